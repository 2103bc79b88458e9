using System.IO;
using System.Linq;
using FileExplorer.Model;
using Xunit;

namespace FileExplorer.Tests
{
    public class DesktopPagingTests
    {
        static string[] Names(ObservableFileSystemExplorerService sys)
        {
            return sys.Items.Select(i => i.DirInfo.DisplayName).ToArray();
        }

        /// <summary>The watchers end before the folder is removed, or they reload from a folder that is gone.</summary>
        static void StopWatching(ObservableFileSystemExplorerService sys)
        {
            sys.Paths = null;
            sys.Path = null;
        }

        static ObservableFileSystemExplorerService Desktop(TempFolder t, int files, int perPage)
        {
            string desktop = t.Dir("Desktop");
            for (int i = 0; i < files; i++)
            {
                // Two-digit numbers keep name order and creation order the same, f00 to f09.
                t.File(Path.Combine("Desktop", "f" + i.ToString("00") + ".txt"));
            }
            return new ObservableFileSystemExplorerService { Path = desktop, ItemsThatCanFit = perPage };
        }

        [Fact]
        public void DesktopListsUserAndCommonItemsFoldersFirstInPages()
        {
            using (var t = new TempFolder())
            {
                t.File("User/b.txt");
                t.File("User/Mail.lnk");
                t.File("User/.hidden");
                t.Dir("User/Work");
                t.File("Common/a.txt");
                t.Dir("Common/Tools");

                // As the window joins it: the user's desktop, the page size, then the common desktop.
                var sys = new ObservableFileSystemExplorerService();
                sys.Path = t.Dir("User");
                sys.ItemsThatCanFit = 3;
                sys.Paths = new[] { t.Dir("Common") };

                // Folders come first, and the user's and common items are merged. The hidden file
                // is left out and Mail.lnk shows as Mail. Five items at three a page make two
                // pages.
                Assert.Equal(new[] { "Tools", "Work", "a.txt" }, Names(sys));
                Assert.Equal(2, sys.TotalPages);
                sys.GoToNextPage();
                // b.txt comes before Mail, so the order ignores case.
                Assert.Equal(new[] { "b.txt", "Mail" }, Names(sys));
                Assert.Equal(2, sys.DisplayCurrentPage);
                StopWatching(sys);
            }
        }

        [Fact]
        public void PagingStopsAtTheFirstAndLastPage()
        {
            using (var t = new TempFolder())
            {
                var sys = Desktop(t, 5, 2);
                // On page 1, going back stays on page 1.
                sys.GoToPrevPage();
                Assert.Equal(1, sys.DisplayCurrentPage);
                Assert.Equal(new[] { "f00.txt", "f01.txt" }, Names(sys));

                sys.GoToNextPage();
                sys.GoToNextPage();
                sys.GoToNextPage();
                // Five files at two a page make three pages. The third GoToNextPage is held at the
                // last page.
                Assert.Equal(3, sys.DisplayCurrentPage);
                Assert.Equal(new[] { "f04.txt" }, Names(sys));
                StopWatching(sys);
            }
        }

        [Fact]
        public void ResizingRecountsPagesAndKeepsThePageInRange()
        {
            using (var t = new TempFolder())
            {
                var sys = Desktop(t, 6, 2);
                sys.GoToNextPage();
                sys.GoToNextPage();
                Assert.Equal(3, sys.DisplayCurrentPage);

                // Six items at four a page make two pages. Page 3 is then out of range and falls
                // back to page 2, which holds f04 and f05.
                sys.ItemsThatCanFit = 4;
                Assert.Equal(2, sys.TotalPages);
                Assert.Equal(2, sys.DisplayCurrentPage);
                Assert.Equal(new[] { "f04.txt", "f05.txt" }, Names(sys));

                // A window too small for one item shows one empty page.
                sys.ItemsThatCanFit = 0;
                Assert.Equal(1, sys.TotalPages);
                Assert.Empty(sys.Items);
                StopWatching(sys);
            }
        }

        [Fact]
        public void PageIndicatorsFollowThePageCountAndCurrentPage()
        {
            using (var t = new TempFolder())
            {
                var sys = Desktop(t, 3, 3);
                Assert.False(sys.ShowPageIndicators);

                // Three items at one a page make three pages, so there are dots for pages 1 to 3
                // only. One step forward selects page 2.
                sys.ItemsThatCanFit = 1;
                sys.GoToNextPage();
                Assert.True(sys.ShowPageIndicators);
                Assert.True(sys.ShowGraphicalPageIndicators);
                Assert.False(sys.ShowTextPageIndicators);
                Assert.True(sys.ShowPage3);
                Assert.False(sys.ShowPage4);
                Assert.False(sys.Page1Selected);
                Assert.True(sys.Page2Selected);
                StopWatching(sys);
            }

            using (var t = new TempFolder())
            {
                // More pages than dots: the text indicator instead.
                var sys = Desktop(t, 9, 1);
                Assert.Equal(9, sys.TotalPages);
                Assert.False(sys.ShowGraphicalPageIndicators);
                Assert.True(sys.ShowTextPageIndicators);
                StopWatching(sys);
            }
        }
    }
}
