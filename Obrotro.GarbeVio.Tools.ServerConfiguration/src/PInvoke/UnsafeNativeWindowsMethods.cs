using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke
{
    /// <summary>
    /// Class to wrap unmanaged calls to the Windows account, logon and local group APIs
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class UnsafeNativeWindowsMethods
    {
        private const string ClassName = "NativeWindowsMethods";

        /// <summary>
        /// These are well-known SIDs. Unlike the account names, they do not change with the OS
        /// language.
        /// </summary>
        private const string RemoteDesktopUsersSid = "S-1-5-32-555";
        private const string AnonymousLogonSid = "S-1-5-7";
        private const string UsersSid = "S-1-5-32-545";
        private const string AuthenticatedUsersSid = "S-1-5-11";

        private const int ErrorInsufficientBuffer = 122;
        private const int ErrorMemberInAlias = 1378;
        private const int Logon32LogonInteractive = 2;
        private const int Logon32ProviderDefault = 0;

        private readonly ILogger _logger;

        public UnsafeNativeWindowsMethods(IUnityContainer container)
        {
            // The logger is resolved once, when this object is constructed.
            _logger = container.Resolve<ILogger>();
        }

        /// <summary>
        /// The SID of an account, group or machine name, e.g. "machine\user" or "user".
        /// </summary>
        /// <exception cref="Win32Exception">The name is not known.</exception>
        public SecurityIdentifier LookupAccountName(string systemName, string accountName)
        {
            using (var logger = _logger.LogFunction<string>(ClassName, MethodNamePropertyInfo.Create(() => accountName)))
            {
                // The SID buffer is the largest size a SID can have. The domain name buffer gets
                // 256 characters.
                var sid = new byte[SecurityIdentifier.MaxBinaryLength];
                var sidLength = (uint)sid.Length;
                var domain = new StringBuilder(256);
                var domainLength = (uint)domain.Capacity;
                int use;
                // On failure, CreateException reads the last Win32 error, which SetLastError
                // keeps. No other API call may come in between.
                if (!UnsafeMethods.LookupAccountName(systemName, accountName, sid, ref sidLength, domain, ref domainLength, out use))
                {
                    throw CreateException("LookupAccountName", accountName);
                }

                // The SID is parsed from offset 0, and its length comes from the SID's own header
                // rather than from sidLength.
                var result = new SecurityIdentifier(sid, 0);
                logger.ReturnValue = result.Value;
                return result;
            }
        }

        /// <summary>
        /// "domain\name" of a SID given in its string form, e.g. S-1-5-32-544.
        /// </summary>
        public string GetAccountNameFromStringSid(string stringSid)
        {
            using (var logger = _logger.LogFunction<string>(ClassName, MethodNamePropertyInfo.Create(() => stringSid)))
            {
                var sid = new SecurityIdentifier(stringSid);
                var binarySid = new byte[sid.BinaryLength];
                sid.GetBinaryForm(binarySid, 0);

                var name = new StringBuilder(256);
                var nameLength = (uint)name.Capacity;
                var domain = new StringBuilder(256);
                var domainLength = (uint)domain.Capacity;
                int use;
                if (!UnsafeMethods.LookupAccountSid(null, binarySid, name, ref nameLength, domain, ref domainLength, out use))
                {
                    throw CreateException("LookupAccountSid", stringSid);
                }

                // An empty domain gives the bare name. Otherwise the result has the form
                // "domain\name".
                return logger.ReturnValue = domain.Length == 0 ? name.ToString() : domain + @"\" + name;
            }
        }

        public void AddAnonymousUsersToRemoteDesktopGroup()
        {
            AddToRemoteDesktopGroup(AnonymousLogonSid);
        }

        public void AddUsersToRemoteDesktopGroup()
        {
            AddToRemoteDesktopGroup(UsersSid);
        }

        public void AddAuthenticatedUsersToRemoteDesktopGroup()
        {
            AddToRemoteDesktopGroup(AuthenticatedUsersSid);
        }

        /// <summary>
        /// Logs the user on and impersonates them until the returned context is disposed.
        /// </summary>
        /// <exception cref="Win32Exception">The logon failed.</exception>
        public WindowsImpersonationContext LogonUser(string userName, string domainName, string password)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => userName, () => domainName)))
            {
                IntPtr token;
                // The logon is interactive with the default provider. Only userName and domainName
                // are logged, never the password.
                if (!UnsafeMethods.LogonUser(userName, domainName, password, Logon32LogonInteractive, Logon32ProviderDefault, out token))
                {
                    throw CreateException("LogonUser", userName);
                }

                try
                {
                    // WindowsIdentity keeps its own duplicate of the token, so the logon handle is
                    // closed here in every case. Impersonation lasts until the caller disposes the
                    // returned context.
                    return new WindowsIdentity(token).Impersonate();
                }
                finally
                {
                    UnsafeMethods.CloseHandle(token);
                }
            }
        }

        /// <summary>
        /// The group is found by its SID, since its name is localised; a member already in it is
        /// no error.
        /// </summary>
        private void AddToRemoteDesktopGroup(string memberSid)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => memberSid)))
            {
                // The group is looked up by its SID on every call, because its name depends on the
                // OS language.
                string groupName = Utils.AccountUtil.GetUserName(GetAccountNameFromStringSid(RemoteDesktopUsersSid));

                var sid = new SecurityIdentifier(memberSid);
                var binarySid = new byte[sid.BinaryLength];
                sid.GetBinaryForm(binarySid, 0);
                // The buffer is pinned so the address stored in the struct stays valid while the
                // native call reads it.
                var sidHandle = GCHandle.Alloc(binarySid, GCHandleType.Pinned);
                try
                {
                    var member = new UnsafeMethods.LOCALGROUP_MEMBERS_INFO_0 { lgrmi0_sid = sidHandle.AddrOfPinnedObject() };
                    // A null server means the local machine. Level 0 means each entry carries only
                    // a SID, and one entry is passed.
                    int result = UnsafeMethods.NetLocalGroupAddMembers(null, groupName, 0, ref member, 1);
                    // ErrorMemberInAlias means the SID is already a member. It counts as success,
                    // so the call can safely be repeated.
                    if (result != 0 && result != ErrorMemberInAlias)
                    {
                        // The Net API returns its error code instead of setting the last error, so
                        // the code is used directly rather than through CreateException.
                        var exception = new Win32Exception(result, ExceptionStrings.Win32ExceptionWithReturn("NetLocalGroupAddMembers", groupName + ", " + memberSid, result.ToString()));
                        _logger.LogException(exception);
                        throw exception;
                    }
                }
                finally
                {
                    sidHandle.Free();
                }
            }
        }

        private Win32Exception CreateException(string functionName, string args)
        {
            // This must run straight after the failed call, before any other API call can
            // overwrite the last error.
            var exception = new Win32Exception(Marshal.GetLastWin32Error(), ExceptionStrings.Win32Exception(functionName, args));
            _logger.LogException(exception);
            return exception;
        }

        private static class UnsafeMethods
        {
            [StructLayout(LayoutKind.Sequential)]
            internal struct LOCALGROUP_MEMBERS_INFO_0
            {
                public IntPtr lgrmi0_sid;
            }

            [DllImport("advapi32.dll", EntryPoint = "LookupAccountNameW", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] sid, ref uint cbSid,
                                                          StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out int peUse);

            [DllImport("advapi32.dll", EntryPoint = "LookupAccountSidW", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool LookupAccountSid(string lpSystemName, byte[] sid, StringBuilder name, ref uint cchName,
                                                         StringBuilder referencedDomainName, ref uint cchReferencedDomainName, out int peUse);

            [DllImport("advapi32.dll", EntryPoint = "LogonUserW", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                                  int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool CloseHandle(IntPtr handle);

            /// <summary>
            /// There is no SetLastError here because the status comes back as the return value.
            /// </summary>
            [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
            internal static extern int NetLocalGroupAddMembers(string serverName, string groupName, int level,
                                                               ref LOCALGROUP_MEMBERS_INFO_0 buf, int totalEntries);
        }
    }
}
