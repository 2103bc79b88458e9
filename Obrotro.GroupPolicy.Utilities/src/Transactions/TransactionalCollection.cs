using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Obrotro.GroupPolicy.Utilities.Transactions
{
    /// <summary>
    /// A list that takes part in transactions like TransactionalPropertyBag: inside one, the first
    /// change enlists and a rollback puts the former items back. It has no CollectionChanged;
    /// InternalCollectionChanged reports every change as it is made, with the collection as sender.
    /// </summary>
    public class TransactionalCollection<T> : Collection<T>
    {
        private readonly Enlistment _enlistment;

        public TransactionalCollection()
        {
            // The first change inside a transaction takes a copy of the items, and a rollback
            // hands that copy to Restore. A commit has nothing to do.
            _enlistment = new Enlistment(() => new List<T>(Items), Restore, () => { });
        }

        public event NotifyCollectionChangedEventHandler InternalCollectionChanged;

        public void Move(int oldIndex, int newIndex)
        {
            // BeforeChange must run before the list changes so that the snapshot holds the former
            // items. The same order holds in every mutator below.
            _enlistment.BeforeChange();
            T item = Items[oldIndex];
            Items.RemoveAt(oldIndex);
            // newIndex is the final position. For example, Move(0, 2) on [a, b, c] gives [b, c,
            // a].
            Items.Insert(newIndex, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        protected override void InsertItem(int index, T item)
        {
            _enlistment.BeforeChange();
            base.InsertItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            _enlistment.BeforeChange();
            T item = Items[index];
            base.RemoveItem(index);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            _enlistment.BeforeChange();
            T old = Items[index];
            base.SetItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
        }

        protected override void ClearItems()
        {
            _enlistment.BeforeChange();
            base.ClearItems();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Restore(object snapshot)
        {
            // Restore writes Items directly, bypassing the overrides, so it does not enlist again
            // or raise an event per item. One Reset follows.
            Items.Clear();
            foreach (T item in (List<T>)snapshot)
            {
                Items.Add(item);
            }
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying the handler first keeps an unsubscribe between the check and the call from
            // causing a null call.
            NotifyCollectionChangedEventHandler handler = InternalCollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// A read-only, live view of a TransactionalCollection.
    /// </summary>
    public class ReadOnlyTransactionalCollection<T> : ReadOnlyCollection<T>
    {
        /// <summary>
        /// The view wraps the collection itself, so it shows later changes, including rollbacks.
        /// </summary>
        public ReadOnlyTransactionalCollection(TransactionalCollection<T> collection) : base(collection)
        {
        }
    }
}
