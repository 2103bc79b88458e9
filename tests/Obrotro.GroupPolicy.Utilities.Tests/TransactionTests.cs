using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Xunit;

namespace Obrotro.GroupPolicy.Utilities.Tests
{
    public class TransactionTests
    {
        /// <summary>
        /// None comes first, so it is default(Kind), which Get returns while State is unset.
        /// </summary>
        private enum Kind { None, Some }

        // Stands for a policy setting: its properties live in the bag, and committing validates.
        private sealed class Setting : INotifyPropertyChanged
        {
            private readonly TransactionalPropertyBag _properties;

            public Setting()
            {
                // The bag holds this setting as owner, so change notifications name the setting as
                // sender.
                _properties = new TransactionalPropertyBag(this);
                // Preparing runs at commit; an exception from Validate fails the whole commit and
                // rolls every change back.
                _properties.Preparing += (s, e) => Validate();
            }

            /// <summary>
            /// A plain property outside the bag: it counts validations, one per commit however many
            /// properties were touched.
            /// </summary>
            public int Prepared { get; private set; }

            public string Name { get { return _properties.Get(() => Name); } set { _properties.Set(() => Name, value); } }
            public Guid Id { get { return _properties.Get(() => Id); } set { _properties.Set(() => Id, value); } }
            public Kind State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
            /// <summary>
            /// Enabled reads true until set, unlike the type default false the other properties
            /// fall back to.
            /// </summary>
            public bool Enabled { get { return _properties.Get(() => Enabled, defaultValue: true); } set { _properties.Set(() => Enabled, value); } }
            public int Value { get { return _properties.Get(() => Value); } set { _properties.Set(() => Value, value); } }

            public event PropertyChangedEventHandler PropertyChanged
            {
                // Handlers are kept by the bag, which raises them with this setting as sender.
                add { _properties.AddPropertyChangedHandler(this, value); }
                remove { _properties.RemovePropertyChangedHandler(this, value); }
            }

            private void Validate()
            {
                Prepared++;
                if (Value < 0)
                {
                    throw new InvalidOperationException("negative");
                }
            }
        }

        [Fact]
        public void Get_GivesTheTypeDefaultOrTheGivenDefaultUntilAValueIsSet()
        {
            var setting = new Setting();

            Assert.Null(setting.Name);
            Assert.Equal(Guid.Empty, setting.Id);
            Assert.Equal(Kind.None, setting.State);
            Assert.True(setting.Enabled);

            setting.Enabled = false;
            setting.State = Kind.Some;

            Assert.False(setting.Enabled);
            Assert.Equal(Kind.Some, setting.State);
        }

        [Fact]
        public void Set_NotifiesTheOwnerOnlyWhenTheValueChanges()
        {
            var setting = new Setting();
            var changes = new List<Tuple<object, string>>();
            PropertyChangedEventHandler handler = (s, e) => changes.Add(Tuple.Create(s, e.PropertyName));
            setting.PropertyChanged += handler;

            setting.Name = "a";
            // Same value again: no notification.
            setting.Name = "a";
            setting.Enabled = true;   // unset before: stored, and told, though the getter gave true
            setting.Name = "b";
            setting.PropertyChanged -= handler;
            // The handler is already removed, so "c" raises nothing; the expected list ends with
            // "b"'s change.
            setting.Name = "c";

            Assert.Equal(new[] { "Name", "Enabled", "Name" }, changes.Select(c => c.Item2));
            Assert.All(changes, c => Assert.Same(setting, c.Item1));
        }

        [Fact]
        public void Commit_RunsPreparingOnEveryTouchedBagAndKeepsTheChanges()
        {
            var first = new Setting();
            var second = new Setting();
            var untouched = new Setting();

            // Run prepares only bags touched inside it: first is prepared once despite two
            // changes, and untouched not at all.
            TransactionalCommit.Run(() =>
            {
                first.Value = 5;
                first.Name = "x";
                second.Value = 7;
            });

            Assert.Equal(1, first.Prepared);
            Assert.Equal(1, second.Prepared);
            Assert.Equal(0, untouched.Prepared);
            Assert.Equal(5, first.Value);
            Assert.Equal(7, second.Value);
        }

        [Fact]
        public void Commit_AValidatorsExceptionReachesTheCommitterAndEveryChangeIsRolledBack()
        {
            // These values are set outside any transaction, so they are what the rollback returns
            // to.
            var valid = new Setting { Value = 1 };
            var invalid = new Setting { Value = 2, Name = "before" };
            var list = new TransactionalCollection<string> { "a" };

            // The validator's own exception reaches the caller unchanged, and changes that passed
            // validation, including the collection's, are undone too.
            var ex = Assert.Throws<InvalidOperationException>(() => TransactionalCommit.Run(() =>
            {
                valid.Value = 3;
                list.Add("b");
                invalid.Name = "after";
                invalid.Value = -1;
            }));

            Assert.Equal("negative", ex.Message);
            Assert.Equal(1, valid.Value);
            Assert.Equal(2, invalid.Value);
            Assert.Equal("before", invalid.Name);
            Assert.Equal(new[] { "a" }, list);
        }

        [Fact]
        public void Collection_ReportsEachChangeWithItsItemsAndTheCollectionAsSender()
        {
            var list = new TransactionalCollection<string>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            // Every event must carry the collection itself as sender.
            list.InternalCollectionChanged += (s, e) => { Assert.Same(list, s); events.Add(e); };

            list.Add("a");
            list.Add("b");
            // List is now c,a,b: c is added at 0 and "a" then removed from 1.
            list.Insert(0, "c");
            list.Remove("a");
            // Replacing index 0 swaps c for d, giving d,b; Move(1,0) then brings b to the front.
            list[0] = "d";
            list.Move(1, 0);
            ((System.Collections.IList)list).Add("e");
            // Clear reports a single Reset, not one Remove per item.
            list.Clear();

            Assert.Equal(
                new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add,
                        NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Move,
                        NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Reset },
                events.Select(e => e.Action).ToArray());
            Assert.Equal(new object[] { "c" }, events[2].NewItems.Cast<object>());
            Assert.Equal(0, events[2].NewStartingIndex);
            Assert.Equal(new object[] { "a" }, events[3].OldItems.Cast<object>());
            Assert.Equal(1, events[3].OldStartingIndex);
            Assert.Equal(new object[] { "d" }, events[4].NewItems.Cast<object>());
            Assert.Equal(new object[] { "c" }, events[4].OldItems.Cast<object>());
            Assert.Equal(new object[] { "b" }, events[5].NewItems.Cast<object>());
            Assert.Equal(0, events[5].NewStartingIndex);
            Assert.Equal(1, events[5].OldStartingIndex);
            Assert.Empty(list);
        }
    }
}
