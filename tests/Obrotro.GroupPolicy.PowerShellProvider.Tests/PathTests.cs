using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.PowerShellProvider.Copy;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using Xunit;

namespace Obrotro.GroupPolicy.PowerShellProvider.Tests
{
    public class PathTests
    {
        [Fact]
        public void PathElements_NameEachPhasesFolderAndReadItBackInAnyCase()
        {
            Assert.Equal(new[] { "User", "Computer", "Session" }, new[] { Phase.User, Phase.Server, Phase.Session }.Select(p => PathElements.PhaseToElement[p]));
            Assert.Equal(Phase.Server, PathElements.ElementToPhase["COMPUTER"]);
            Assert.Equal(Phase.User, PathWalking.ScopeExtensions.PhaseOf("LocalGPO:/user/Unfiltered/Settings"));
            Assert.Throws<KeyNotFoundException>(() => PathWalking.ScopeExtensions.PhaseOf("LocalGPO:/Server"));
            // Test-Path -IsValid walks the segments after the drive: the first names the phase.
            Assert.False(new DataModel.Scope[0].IsValidPath(new Queue<string>(new[] { "User", "Unfiltered" })));
            Assert.False(new DataModel.Scope[0].IsValidPath(new Queue<string>(new[] { "Server" })));
        }

        [Fact]
        public void IsContainer_IsFalseOnlyForAFilterUnderItsTypeFolder()
        {
            Assert.False(Provider.IsContainer(@"LocalGPO:\User\Branch\Filters\ClientName\pcs"));
            Assert.True(Provider.IsContainer(@"LocalGPO:\User\Branch\Filters\ClientName"));
            Assert.True(Provider.IsContainer(@"LocalGPO:\User\Branch\Settings\ICA\Timeout"));
        }

        [Fact]
        public void ListItems_AreNamedByOneBasedIndexesAndConvertedToTheListsType()
        {
            var list = new List<int> { 10, 20, 30 };

            Assert.Equal(new[] { "1", "3" }, new[] { 0.ExternalIndex(), 2.ExternalIndex() });
            Assert.Equal(2, "3".InternalIndex());
            Assert.Equal(0, list.InsertPSObject(-5, "5"));
            Assert.Equal(4, list.InsertPSObject(99, "40"));
            list.ReplacePSObject("2", "11");
            list.ReplacePSObject("9", "50");
            Assert.Equal(new[] { 5, 11, 20, 30, 40, 50 }, list);

            var item = (ListItem<int>)((IList)list).ExternalObject(4);
            item.Index = 1;
            item.Value = 41;
            Assert.Equal(new[] { 41, 5, 11, 20, 30, 50 }, list);
        }

        [Fact]
        public void DictionaryItems_RenameAndReplaceTheirEntryWithKeysAndValuesConverted()
        {
            var dictionary = new Dictionary<int, int> { { 1, 100 }, { 2, 200 } };
            IDictionary entries = dictionary;

            var item = (DictionaryItem<int, int>)entries.ExternalObject(2);
            ((DictionaryItem)item).Key = "7";
            item.Value = 700;
            entries.ConvertAndAdd("3", "300");

            Assert.Equal(new[] { 1, 3, 7 }, dictionary.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 100, 300, 700 }, new[] { dictionary[1], dictionary[3], dictionary[7] });
            Assert.True(entries.ContainsKey("7"));
            // An entry without a value, as New-Item without -Value adds it, is shown as well.
            Assert.Equal("empty", ((DictionaryItem)((IDictionary)new Dictionary<string, string> { { "empty", null } }).ExternalObject("empty")).Key);
        }

        [Fact]
        public void CopyRules_AppendOrPlaceAClonedListItemAndKeyADictionaryCopyInTheDestinationsType()
        {
            var source = new int[] { 1 };
            var list = new List<int[]> { new[] { 0 } };
            var lists = new Lists();
            var dictionary = new Dictionary<int, int[]> { { 5, source } };
            var dictionaries = new Dictionaries();

            Assert.Equal("2", lists.DefaultName(list, source));
            Assert.NotSame(source, lists.Create(source, list, "1"));
            object copy = dictionaries.Create(source, dictionary, "6");
            Assert.Equal(new[] { 1, 0 }, list.Select(a => a[0]));
            Assert.Equal(new[] { "1", "2" }, list.Select(a => lists.Name(list, a)));
            Assert.Same(copy, dictionary[6]);
            Assert.NotSame(source, copy);
            Assert.Equal("5", dictionaries.Name(dictionary, source));
            Assert.Equal("b", dictionaries.Name(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, 2));
        }

        [Fact]
        public void Convert_ToAnEnumListsTheValidNamesWhenTheValueIsNoneOfThem()
        {
            Assert.Equal(DayOfWeek.Monday, Utilities.Convert<DayOfWeek>("monday"));
            Assert.Equal("3", Utilities.Convert<string>(3));
            Assert.Equal("The value Someday is not a valid System.DayOfWeek. Use one of: Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday",
                Assert.Throws<FormatException>(() => Utilities.Convert<DayOfWeek>("Someday")).Message);
        }

        private sealed class Lists : ListCopy
        {
            public Lists() : base(null)
            {
            }

            public object DefaultName(IList parent, object child) => DefaultChildName(parent, child);

            public object Create(object child, IList parent, object name) => base.Create(child, parent, name);

            public string Name(IList parent, object child) => GetChildName(parent, child);
        }

        private sealed class Dictionaries : DictionaryCopy
        {
            public Dictionaries() : base(null)
            {
            }

            public object Create(object child, IDictionary parent, object name) => base.Create(child, parent, name);

            public string Name(IDictionary parent, object child) => GetChildName(parent, child);
        }
    }
}
