using System;
using System.Transactions;

namespace Obrotro.GroupPolicy.Utilities.Transactions
{
    /// <summary>
    /// Joins a transactional object to the ambient System.Transactions transaction. The first
    /// change made inside a transaction takes a snapshot of the object's state and enlists; when the
    /// transaction commits, the prepare phase runs the object's checks; when it rolls back, the
    /// snapshot is put back.
    /// </summary>
    internal sealed class Enlistment : IEnlistmentNotification
    {
        private readonly Func<object> _snapshot;
        private readonly Action<object> _restore;
        private readonly Action _prepare;
        private Transaction _transaction;
        private object _saved;

        public Enlistment(Func<object> snapshot, Action<object> restore, Action prepare)
        {
            _snapshot = snapshot;
            _restore = restore;
            _prepare = prepare;
        }

        /// <summary>
        /// Called before every change. Outside a transaction, or when already enlisted in the
        /// current one, it does nothing.
        /// </summary>
        public void BeforeChange()
        {
            Transaction current = Transaction.Current;
            if (current == null || current.Equals(_transaction))
            {
                return;
            }
            _saved = _snapshot();
            _transaction = current;
            current.EnlistVolatile(this, EnlistmentOptions.None);
        }

        void IEnlistmentNotification.Prepare(PreparingEnlistment preparingEnlistment)
        {
            try
            {
                _prepare();
            }
            catch (Exception ex)
            {
                // The enlistment that votes for rollback is not told to roll back, so it restores
                // its own state here; the exception is handed to the transaction.
                Restore();
                preparingEnlistment.ForceRollback(ex);
                return;
            }
            preparingEnlistment.Prepared();
        }

        void IEnlistmentNotification.Commit(System.Transactions.Enlistment enlistment)
        {
            _transaction = null;
            _saved = null;
            enlistment.Done();
        }

        void IEnlistmentNotification.Rollback(System.Transactions.Enlistment enlistment)
        {
            Restore();
            enlistment.Done();
        }

        void IEnlistmentNotification.InDoubt(System.Transactions.Enlistment enlistment)
        {
            Restore();
            enlistment.Done();
        }

        private void Restore()
        {
            object saved = _saved;
            _transaction = null;
            _saved = null;
            if (saved != null)
            {
                _restore(saved);
            }
        }
    }
}
