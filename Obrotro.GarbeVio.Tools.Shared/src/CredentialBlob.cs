using System.Security.Cryptography;
using System.Text;

namespace Obrotro.GarbeVio.Tools
{
    /// <summary>
    /// A user's credentials for the farm datastore. The password is kept encrypted for this machine
    /// (DPAPI), and the full user name and password are handed on in that form.
    /// </summary>
    public sealed class CredentialBlob
    {
        private readonly byte[] _encryptedPassword;

        public CredentialBlob(string userName, string domainName, string password)
        {
            UserName = userName ?? string.Empty;
            DomainName = domainName ?? string.Empty;
            _encryptedPassword = Protect(password ?? string.Empty);
        }

        public string UserName { get; private set; }

        public string DomainName { get; private set; }

        public string GetClearTextPassword
        {
            get
            {
                return Encoding.Unicode.GetString(
                    ProtectedData.Unprotect(_encryptedPassword, null, DataProtectionScope.LocalMachine));
            }
        }

        /// <summary>
        /// "domain\user", or the user name alone when there is no domain.
        /// </summary>
        public byte[] EncryptedFullUserName
        {
            get { return Protect(string.IsNullOrEmpty(DomainName) ? UserName : DomainName + @"\" + UserName); }
        }

        public byte[] EncryptedPassword
        {
            get { return (byte[])_encryptedPassword.Clone(); }
        }

        private static byte[] Protect(string text)
        {
            return ProtectedData.Protect(Encoding.Unicode.GetBytes(text), null, DataProtectionScope.LocalMachine);
        }
    }
}
