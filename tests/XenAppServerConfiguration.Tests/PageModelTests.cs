using System.Collections.Generic;
using Obrotro.GarbeVio.Tools.ServerConfiguration;
using Xunit;

namespace XenAppServerConfiguration.Tests
{
    public class PageModelTests
    {
        [Fact]
        public void PageViewModel_RunsItsSelectionHandlersOnlyOnChangeAndAsksItsStateHandlers()
        {
            var calls = new List<string>();
            bool canFinish = false;
            var page = new PageViewModel("Commit")
            {
                SelectedHandler = () => calls.Add("selected"),
                DeselectedHandler = () => calls.Add("deselected"),
                IsFinishButtonEnabledHandler = () => canFinish
            };

            page.IsSelected = true;
            page.IsSelected = true;
            page.IsSelected = false;
            page.IsSelected = false;

            Assert.Equal(new[] { "selected", "deselected" }, calls);
            // Without a handler every button shows and is enabled, except Finish, which is hidden.
            Assert.True(page.IsSelectable && page.IsBackButtonVisible && page.IsNextButtonEnabled && page.IsCancelButtonVisible);
            Assert.False(page.IsFinishButtonVisible);
            Assert.False(page.IsFinishButtonEnabled);
            canFinish = true;
            Assert.True(page.IsFinishButtonEnabled);
        }
    }
}
