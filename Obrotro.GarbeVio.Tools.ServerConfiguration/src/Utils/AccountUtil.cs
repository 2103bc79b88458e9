#region

using System;
using System.Linq;

#endregion

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    /// <summary>
    /// Account utility class
    /// </summary>
    public static class AccountUtil
    {
        /// <summary>
        /// Gets user name from user account: DOMAIN\username
        /// </summary>
        /// <param name="userAccount">User account tochange</param>
        /// <returns>Username</returns>
        public static string GetUserName(string userAccount)
        {
            // Adding 1 means a missing backslash gives 0, which returns the whole input. Only the
            // part after the last backslash is kept, so "A\B\c" gives "c". A null input throws.
            int pos = userAccount.LastIndexOf('\\') + 1;

            if (pos <= 0)
            {
                return userAccount;
            }

            // A trailing backslash, as in "DOM\", gives an empty user name.
            return userAccount.Substring(pos, userAccount.Length - pos);
        }

        /// <summary>
        /// Gets domain name from user account: DOMAIN\username
        /// </summary>
        /// <param name="userAccount">User account to change</param>
        /// <returns>Domain name</returns>
        public static string GetDomainName(string userAccount)
        {
            // Everything before the last backslash is returned, so "A\B\c" gives "A\B"; no
            // backslash gives an empty string.
            int pos = userAccount.LastIndexOf('\\');

            if (pos < 0)
            {
                return string.Empty;
            }

            return userAccount.Substring(0, pos);
        }

        /// <summary>
        /// Returns a fully qualified account name given a user name and domain name
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="domainName">Domain name</param>
        /// <returns>Fully quailifed user account: DOMAIN\Username</returns>
        public static string CreateAccount(string userName, string domainName)
        {
            // Any domain prefix already in userName is discarded, so ("OLD\bob", "NEW") gives
            // "NEW\bob". A null or empty domain returns just "bob".
            string user = AccountUtil.GetUserName(userName);

            if (string.IsNullOrEmpty(domainName))
            {
                return user;
            }

            return domainName + @"\" + user;
        }
    }
}
