using System.Threading;

namespace SolreLor
{
    /// <summary>
    /// The objects the service locks on. Init and Exit are called just inside each lock and
    /// record which thread holds it, for debugging.
    /// </summary>
    internal static class Lock
    {
        internal sealed class LockState
        {
            private int myOwnerThreadId;

            internal void Init()
            {
                myOwnerThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            internal void Exit()
            {
                myOwnerThreadId = 0;
            }
        }

        internal static readonly LockState DatabaseConfiguration = new LockState();
        internal static readonly LockState DbConnectState = new LockState();
        internal static readonly LockState PropertyListSchemaState = new LockState();
        internal static readonly LockState ReconnectTask = new LockState();
        internal static readonly LockState ReconnectThread = new LockState();
    }
}
