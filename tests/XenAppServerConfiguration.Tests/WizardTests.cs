using System.Collections.Generic;
using Obrotro.GarbeVio.Tools.PresentationModel.ViewModel;
using Xunit;

namespace XenAppServerConfiguration.Tests
{
    /// <summary>
    /// The wizard the configuration runs in (MainViewModel's pages: a mode page without buttons, pages
    /// that only some modes select, entry actions, a Finish page), below its WPF view.
    /// </summary>
    public class WizardTests
    {
        private readonly List<string> _entered = new List<string>();
        private bool _joinFarm;

        [Fact]
        public void Next_SkipsThePagesTheModeLeavesOutAndRunsEachEntryAction()
        {
            var wizard = new Wizard();
            var mode = new WizardPage { Name = "Mode", NextButton = { IsVisible = false }, BackButton = { IsVisible = false } };
            var create = new WizardPage { Name = "Create", UpdateAction = page => page.IsSelectable = !_joinFarm };
            var join = new WizardPage { Name = "Join", UpdateAction = page => page.IsSelectable = _joinFarm };
            var commit = new WizardPage
            {
                Name = "Commit",
                NextButton = { Text = "_Apply" },
                UpdateAction = page => page.FinishButton.IsVisible = true
            };
            foreach (var page in new[] { mode, create, join, commit })
            {
                page.SelectedAction = entered => _entered.Add(entered.Name);
                wizard.Pages.Add(page);
            }
            int finished = 0, cancelled = 0;
            commit.FinishFunc = page => ++finished > 0;
            wizard.CancelFunc += w => ++cancelled > 0;
            join.NextButton.IsEnabled = false;
            wizard.Start();

            Assert.Same(mode, wizard.CurrentPage);
            Assert.False(wizard.NextButton.IsVisible);
            Assert.False(wizard.BackButton.IsEnabled);

            // The mode page hides Next; choosing a mode moves on through the wizard's Next.
            _joinFarm = true;
            wizard.Update();
            wizard.NextButton.Execute();
            Assert.Same(join, wizard.CurrentPage);
            Assert.False(wizard.FinishButton.IsVisible);
            Assert.False(wizard.NextButton.IsEnabled);
            Assert.True(wizard.BackButton.IsVisible);
            Assert.Equal("_Next >", wizard.NextButton.Text);

            // The page's own state changes show after the next Update; Finish does nothing on a
            // page without a FinishFunc.
            join.NextButton.IsEnabled = true;
            wizard.Update();
            Assert.True(wizard.NextButton.IsEnabled);
            wizard.FinishButton.Execute();
            Assert.Equal(0, finished);

            wizard.NextButton.Execute();
            Assert.Same(commit, wizard.CurrentPage);
            Assert.Equal("_Apply", wizard.NextButton.Text);
            Assert.True(wizard.FinishButton.IsVisible);
            Assert.False(wizard.NextButton.IsEnabled);
            wizard.FinishButton.Execute();
            wizard.CancelButton.Execute();
            Assert.Equal(1, finished);
            Assert.Equal(1, cancelled);

            // Next on the last page stays there; Back skips the page the mode leaves out.
            wizard.NextButton.Execute();
            wizard.BackButton.Execute();
            Assert.Same(join, wizard.CurrentPage);
            Assert.Equal(new[] { "Mode", "Join", "Commit", "Join" }, _entered);
        }
    }
}
