using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace SolreLor
{
    /// <summary>
    /// Windows logon and impersonation of the account that the log database is reached with in
    /// Integrated mode. One instance keeps one account (the password encrypted in memory) and at
    /// most one impersonation at a time; RevertToSelf ends it.
    /// </summary>
    internal class Impersonation
    {
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private string myUserId = "";
        private string myPassword = "";     // stored as encrypted blob
        private IntPtr myToken = IntPtr.Zero;
        private WindowsImpersonationContext myContext = null;

        /// <summary>
        /// True when the given account differs from the kept one.
        /// </summary>
        internal bool HasUserChanged(string userId, string password)
        {
            return userId != myUserId || password != LogDatabaseConfiguration.Decrypt(myPassword);
        }

        internal void SetAccountInfo(string userId, string password)
        {
            myUserId = userId ?? "";
            myPassword = LogDatabaseConfiguration.Encrypt(password ?? "");
        }

        internal void GetAccountInfo(ref string userId, ref string password)
        {
            userId = myUserId;
            password = LogDatabaseConfiguration.Decrypt(myPassword);
        }

        /// <summary>
        /// Impersonates the kept account. Returns false, without impersonating, when no account
        /// is kept or the mode is None.
        /// </summary>
        internal bool ImpersonateUser(ImpersonationMode mode)
        {
            if (mode == ImpersonationMode.None || myUserId.Length == 0)
                return false;

            return ImpersonateUser(myUserId, LogDatabaseConfiguration.Decrypt(myPassword), mode);
        }

        /// <summary>
        /// Logs the account on ("DOMAIN\user", "user@domain" or "user") and impersonates it on the
        /// calling thread: NewCredentials uses the account for remote access only, Network is a
        /// network logon. Returns false when the logon or the impersonation fails.
        /// </summary>
        internal bool ImpersonateUser(string userId, string password, ImpersonationMode mode)
        {
            if (mode == ImpersonationMode.None)
                return false;

            RevertToSelf();

            string domain = null;
            string user = userId;
            int separator = userId.IndexOf('\\');
            if (separator >= 0)
            {
                domain = userId.Substring(0, separator);
                user = userId.Substring(separator + 1);
            }

            try
            {
                bool loggedOn = (mode == ImpersonationMode.NewCredentials)
                    ? LogonUser(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out myToken)
                    : LogonUser(user, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, out myToken);
                if (!loggedOn)
                {
                    Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": LogonUser failed, error " + Marshal.GetLastWin32Error());
                    myToken = IntPtr.Zero;
                    return false;
                }

                myContext = WindowsIdentity.Impersonate(myToken);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": ImpersonateUser, " + ex);
                RevertToSelf();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the impersonation, if any, and releases the logon token.
        /// </summary>
        internal void RevertToSelf()
        {
            if (myContext != null)
            {
                myContext.Undo();
                myContext.Dispose();
                myContext = null;
            }
            if (myToken != IntPtr.Zero)
            {
                CloseHandle(myToken);
                myToken = IntPtr.Zero;
            }
        }
    }
}
