/*
 * Uses a named system mutex to tell whether another process already holds the single-instance
 * claim. IsFirstInstance keeps the mutex only when it creates it, and ReleaseInstance gives it
 * back.
 */
using System;
using System.Threading;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// A class that takes care of single instace in a Single Process.
    /// </summary>
    public static class SingleApplicationInstance
    {
        #region Constants

        const string MutexId = "Obrotro.XenApp.Tools.ServerConfiguration";

        #endregion

        #region Static Fields

        static Mutex s_singleInstance;

        #endregion

        #region Methods

        public static bool IsFirstInstance()
        {
            bool createdNew;
            // Initial ownership is granted only if the mutex is created here; otherwise this
            // handle is not kept.
            var mutex = new Mutex(true, MutexId, out createdNew);

            if (createdNew)
                s_singleInstance = mutex;

            return createdNew;
        }

        public static void ReleaseInstance()
        {
            if (s_singleInstance != null)
                s_singleInstance.ReleaseMutex();
        }

        #endregion
    }
}
