using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace SolreLor
{
    /// <summary>
    /// Account lookups through Windows.
    /// </summary>
    internal static class AccountInfo
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] Sid,
            ref uint cbSid, StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName, out int peUse);

        /// <summary>
        /// Returns the SID, as "S-1-5-...", of an account name; for a computer name that is the
        /// computer's SID. Throws Win32Exception when the name is not found.
        /// </summary>
        internal static string GetSid(string accountName)
        {
            uint sidSize = 0;
            uint domainSize = 0;
            int use;

            // The first call only asks for the buffer sizes.
            LookupAccountName(null, accountName, null, ref sidSize, null, ref domainSize, out use);

            byte[] sid = new byte[sidSize];
            StringBuilder domain = new StringBuilder((int)domainSize);
            if (!LookupAccountName(null, accountName, sid, ref sidSize, domain, ref domainSize, out use))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return new SecurityIdentifier(sid, 0).Value;
        }
    }
}
