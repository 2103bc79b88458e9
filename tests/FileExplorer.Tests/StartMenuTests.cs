using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FileExplorer.Framework;
using FileExplorer.ViewModel;
using Xunit;

namespace FileExplorer.Tests
{
    public class StartMenuTests
    {
        const string NULLPATH = DirViewModel.NULLPATH;

        static string[] Names(DirViewModel vm)
        {
            return vm.Items.Select(i => i.DisplayName).OrderBy(n => n).ToArray();
        }

        /// <summary>The programs map as the window's CreateDictionary builds it for two roots.</summary>
        static Dictionary<string, string[]> ProgramsMap(string user, string common)
        {
            var both = new[] { user, common };
            var sub = new[] { Path.Combine(user, "Office"), Path.Combine(common, "Office") };
            return new Dictionary<string, string[]>
            {
                { user, both }, { common, both },
                { Path.GetDirectoryName(user), new[] { NULLPATH } }, { Path.GetDirectoryName(common), new[] { NULLPATH } },
                { sub[0], sub }, { sub[1], sub },
            };
        }

        [Fact]
        public void AllProgramsMergesUserAndCommonFoldersAndBackStopsAtTheRoot()
        {
            using (var t = new TempFolder())
            {
                string user = t.Dir("User/Programs"), common = t.Dir("Common/Programs");
                t.File("User/Programs/Notes.lnk");
                t.File("User/Programs/Office/Write.lnk");
                t.File("Common/Programs/Office/Sheet.lnk");
                t.File("Common/Programs/Games/Cards.lnk");

                var vm = new ExplorerWindowViewModel(null, ProgramsMap(user, common));
                vm.DirViewVM.GoToDirectory(common);
                // Games comes from common and Notes from user. Office is in both but is listed
                // once.
                Assert.Equal(new[] { "Games", "Notes", "Office" }, Names(vm.DirViewVM));

                // Names sorts the names, so these checks ignore the listing order.
                vm.DirViewVM.CurrentItem = vm.DirViewVM.Items.First(i => i.Name == "Office");
                vm.DirViewVM.OpenCurrentObject();
                // Sheet comes from common and Write from user, shown without .lnk.
                Assert.Equal(new[] { "Sheet", "Write" }, Names(vm.DirViewVM));

                // The merged sub-folder is opened as the user's one; back lists its merged parent.
                vm.DirViewVM.OpenParentObject();
                // Back from the merged Office goes to the user root, the first entry in the map,
                // and lists its 3 merged items.
                Assert.Equal(user, vm.CurrentDirectory);
                Assert.Equal(3, vm.DirViewVM.Items.Count);

                // Above the programs roots the map says NULL_PATH: back to the recent items.
                vm.DirViewVM.OpenParentObject();
                Assert.Null(vm.CurrentDirectory);

                // A nav link replaces the map: the programs root is then listed alone.
                vm.DirViewVM.UpdateDictionary(new Dictionary<string, string[]> { { t.Root, new[] { NULLPATH } } }, false);
                vm.DirViewVM.GoToDirectory(user);
                Assert.Equal(new[] { "Notes", "Office" }, Names(vm.DirViewVM));
            }
        }

        [Fact]
        public void LibraryLocationsAreReadInOrderAndMissingOnesLeftOut()
        {
            using (var t = new TempFolder())
            {
                string docs = t.Dir("Users/me/Documents"), shared = t.Dir("Public/Documents");
                // Three locations: the first has a trailing separator and the second does not
                // exist. The result keeps the file's order, drops the missing one and trims the
                // separator.
                string library = t.File("Libraries/Documents.library-ms",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<libraryDescription xmlns=\"http://schemas.microsoft.com/windows/2009/library\">" +
                    "<name>Documents</name><searchConnectorDescriptionList>" +
                    "<searchConnectorDescription><simpleLocation><url>" + docs + Path.DirectorySeparatorChar + "</url></simpleLocation></searchConnectorDescription>" +
                    "<searchConnectorDescription><simpleLocation><url>" + Path.Combine(t.Root, "gone") + "</url></simpleLocation></searchConnectorDescription>" +
                    "<searchConnectorDescription><simpleLocation><url>" + shared + "</url></simpleLocation></searchConnectorDescription>" +
                    "</searchConnectorDescriptionList></libraryDescription>");

                var fi = new FileInfo(library);
                Assert.Equal(new[] { docs, shared }, LibraryHelper.GetLibraryPathStrings(fi));
                FileInfo first = LibraryHelper.GetLibraryPaths(fi).First();
                Assert.Equal(docs, first.FullName);
                // The folder above a location is what the library map sends back to.
                Assert.Equal(t.Dir("Users/me"), first.DirectoryName);
            }
        }

        [Fact]
        public void ALibraryIsBrowsedAsOneFolderAndBackReturnsToItsFolder()
        {
            using (var t = new TempFolder())
            {
                string docs = t.Dir("Users/me/Documents"), shared = t.Dir("Public/Documents");
                string libraries = t.Dir("Libraries");
                t.File("Users/me/Documents/cv.txt");
                t.File("Public/Documents/memo.txt");
                t.File("Libraries/Documents.library-ms");
                var both = new[] { docs, shared };

                // The map label_MouseClick builds for a library, laid over the programs map.
                var vm = new ExplorerWindowViewModel(null, ProgramsMap(t.Dir("User/Programs"), t.Dir("Common/Programs")));
                // Without false this map is laid over the programs map. Each location's parent
                // maps to the Libraries folder, and t.Root to NULLPATH.
                vm.DirViewVM.UpdateDictionary(new Dictionary<string, string[]>
                {
                    { t.Root, new[] { NULLPATH } },
                    { docs, both }, { t.Dir("Users/me"), new[] { libraries } },
                    { shared, both }, { t.Dir("Public"), new[] { libraries } },
                });
                vm.DirViewVM.GoToDirectory(docs);
                Assert.Equal(new[] { "cv.txt", "memo.txt" }, Names(vm.DirViewVM));

                vm.DirViewVM.OpenParentObject();
                Assert.Equal(libraries, vm.CurrentDirectory);
                // The library file is listed without its extension.
                Assert.Equal(new[] { "Documents" }, Names(vm.DirViewVM));
                // The parent of Libraries is t.Root, which maps to NULLPATH.
                vm.DirViewVM.OpenParentObject();
                Assert.Null(vm.CurrentDirectory);

                // The programs map is still there under the library's.
                vm.DirViewVM.GoToDirectory(t.Dir("User/Programs"));
                vm.DirViewVM.OpenParentObject();
                Assert.Null(vm.CurrentDirectory);
            }
        }

        [Fact]
        public void RecentItemsAreListedMostRecentFirst()
        {
            using (var t = new TempFolder())
            {
                string recent = t.Dir("Recent");
                var now = DateTime.Now;
                // The files are made in a different order from the expected one. Their write times
                // alone set the order, most recent first.
                File.SetLastWriteTime(t.File("Recent/old.txt.lnk"), now.AddDays(-2));
                File.SetLastWriteTime(t.File("Recent/new.txt.lnk"), now);
                File.SetLastWriteTime(t.File("Recent/mid.txt.lnk"), now.AddDays(-1));

                var vm = new ExplorerWindowViewModel(null, null);
                vm.DirViewVM.RecentFolder = recent;
                vm.RecentState = ExplorerWindowViewModel.RecentType.Documents;
                Assert.Equal(new[] { "new.txt", "mid.txt", "old.txt" }, vm.DirViewVM.Items.Select(i => i.DisplayName));

                // Programs started from the menu, last started first; a recent document and a program
                // that fails to start are not among them.
                string a = Program(t, "Apps/A.lnk"), b = Program(t, "Apps/B.lnk");
                string broken = t.File("Apps/Broken.lnk");
                // A is started twice but appears once, at the front. Broken is an empty file that
                // cannot start, and new.txt.lnk is a recent document, not a program.
                foreach (string started in new[] { a, b, a, broken, Path.Combine(recent, "new.txt.lnk") })
                {
                    vm.DirViewVM.CurrentItem = new DirInfo(new FileInfo(started));
                    vm.DirViewVM.OpenCurrentObject();
                }
                vm.RecentState = ExplorerWindowViewModel.RecentType.Programs;
                Assert.Equal(new[] { a, b }, vm.DirViewVM.Items.Select(i => i.Path));
            }
        }

        /// <summary>A shortcut the shell can start here: an executable script that exits at once.</summary>
        static string Program(TempFolder t, string relative)
        {
            // An executable script with a shebang line lets Process.Start run it here. chmod is
            // awaited so the bit is set before the file is used.
            string path = t.File(relative, "#!/bin/sh\nexit 0\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }
    }
}
