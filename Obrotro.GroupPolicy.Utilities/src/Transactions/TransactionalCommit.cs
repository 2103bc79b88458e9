using System;
using System.Runtime.ExceptionServices;
using System.Transactions;

namespace Obrotro.GroupPolicy.Utilities.Transactions
{
    /// <summary>
    /// Runs a set of changes as one transaction over the transactional property bags and
    /// collections they touch. Committing raises each touched bag's Preparing event; an exception
    /// thrown there (a validator's InvalidOperationException) rolls every change back and reaches
    /// the caller as it was thrown.
    /// </summary>
    public static class TransactionalCommit
    {
        public static void Run(Action changes)
        {
            try
            {
                using (var scope = new TransactionScope())
                {
                    changes();
                    scope.Complete();
                }
            }
            catch (TransactionAbortedException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
