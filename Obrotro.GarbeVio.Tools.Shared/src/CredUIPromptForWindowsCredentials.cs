using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Obrotro.GarbeVio.Tools
{
    /// <summary>
    /// The Windows credential dialog (credui.dll): asks for a user name and password, with Data's
    /// title and message, starting from Data's CredentialBlob user. RequestDomainCredentials asks for
    /// Windows (domain) credentials; otherwise any user name is taken as it is typed (e.g. a database
    /// login). Invoke gives true and a new Data.CredentialBlob when the user accepts, false when the
    /// user cancels, null when the dialog fails.
    /// </summary>
    public sealed class CredUIPromptForWindowsCredentials
    {
        private const int ErrorSuccess = 0;
        /// <summary>
        /// Win32 ERROR_CANCELLED: the user closed or cancelled the dialog.
        /// </summary>
        private const int ErrorCancelled = 1223;
        /// <summary>
        /// CREDUIWIN_GENERIC: the dialog takes the user name as typed and does not ask for Windows
        /// credentials.
        /// </summary>
        private const int CreduiwinGeneric = 0x1;
        private const int CreduiMaxUserNameLength = 513;
        private const int CreduiMaxPasswordLength = 256;
        private const int CreduiMaxDomainLength = 337;

        public CredUIPromptForWindowsCredentials()
        {
            Data = new CredentialsData();
        }

        public CredentialsData Data { get; private set; }

        public bool? Invoke()
        {
            // The API checks cbSize against the native structure, so it must be the marshalled
            // size.
            var info = new CREDUI_INFO
            {
                cbSize = Marshal.SizeOf(typeof(CREDUI_INFO)),
                hwndParent = OwnerHandle(),
                pszMessageText = Data.Message,
                pszCaptionText = Data.Title
            };

            IntPtr inBuffer = IntPtr.Zero;
            int inBufferSize = 0;
            IntPtr outBuffer = IntPtr.Zero;
            uint outBufferSize = 0;
            uint authPackage = 0;
            bool save = false;
            try
            {
                // The dialog is pre-filled only when there is a user name to show. The packed
                // password is always empty.
                if (Data.CredentialBlob != null && Data.CredentialBlob.UserName.Length > 0)
                {
                    string user = string.IsNullOrEmpty(Data.CredentialBlob.DomainName)
                                      ? Data.CredentialBlob.UserName
                                      : Data.CredentialBlob.DomainName + @"\" + Data.CredentialBlob.UserName;
                    // This first call has no buffer and only reports the size needed in
                    // inBufferSize. Its false return is expected, so it is ignored.
                    CredPackAuthenticationBuffer(0, user, string.Empty, IntPtr.Zero, ref inBufferSize);
                    inBuffer = Marshal.AllocCoTaskMem(inBufferSize);
                    if (!CredPackAuthenticationBuffer(0, user, string.Empty, inBuffer, ref inBufferSize))
                    {
                        return null;
                    }
                }

                // authError 0 shows no error text. With flags 0 the dialog asks for Windows
                // credentials; with the generic flag it takes any user name.
                int result = CredUIPromptForWindowsCredentialsW(ref info, 0, ref authPackage, inBuffer, (uint)inBufferSize,
                                                                out outBuffer, out outBufferSize, ref save,
                                                                Data.RequestDomainCredentials ? 0 : CreduiwinGeneric);
                if (result == ErrorCancelled)
                {
                    return false;
                }
                if (result != ErrorSuccess)
                {
                    return null;
                }

                var userName = new StringBuilder(CreduiMaxUserNameLength);
                var domainName = new StringBuilder(CreduiMaxDomainLength);
                var password = new StringBuilder(CreduiMaxPasswordLength);
                // The lengths go in as the buffer capacities in characters, and the API writes the
                // actual lengths back into them.
                int userNameLength = userName.Capacity, domainNameLength = domainName.Capacity, passwordLength = password.Capacity;
                if (!CredUnPackAuthenticationBuffer(0, outBuffer, outBufferSize, userName, ref userNameLength,
                                                    domainName, ref domainNameLength, password, ref passwordLength))
                {
                    return null;
                }

                // The packed user name may be "domain\user" or "user@domain"; split it as Windows does
                // (a name without a domain stays as it is).
                string typedUser = userName.ToString(), typedDomain = domainName.ToString();
                if (typedDomain.Length == 0)
                {
                    var parsedUser = new StringBuilder(CreduiMaxUserNameLength);
                    var parsedDomain = new StringBuilder(CreduiMaxDomainLength);
                    if (CredUIParseUserName(typedUser, parsedUser, parsedUser.Capacity, parsedDomain, parsedDomain.Capacity) == ErrorSuccess)
                    {
                        typedUser = parsedUser.ToString();
                        typedDomain = parsedDomain.ToString();
                    }
                }

                Data.CredentialBlob = new CredentialBlob(typedUser, typedDomain, password.ToString());
                password.Clear();
                return true;
            }
            finally
            {
                // This runs on every return path, including the null and false returns, so neither
                // buffer outlives the call.
                if (inBuffer != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(inBuffer);
                }
                if (outBuffer != IntPtr.Zero)
                {
                    // The output buffer holds the packed password, so it is zeroed across the size
                    // the dialog reported before it is freed.
                    ZeroMemory(outBuffer, (IntPtr)outBufferSize);
                    Marshal.FreeCoTaskMem(outBuffer);
                }
            }
        }

        private static IntPtr OwnerHandle()
        {
            // Outside a WPF application, or with no main window, the handle is IntPtr.Zero and the
            // dialog has no owner.
            var owner = Application.Current != null ? Application.Current.MainWindow : null;
            return owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
        }

        /// <summary>
        /// What the dialog shows and, after Invoke, the credentials it took.
        /// </summary>
        public sealed class CredentialsData
        {
            public CredentialBlob CredentialBlob { get; set; }

            public bool RequestDomainCredentials { get; set; }

            public string Message { get; set; }

            public string Title { get; set; }
        }

        /// <summary>
        /// The field order and Unicode layout must match the native CREDUI_INFOW. hbmBanner is left
        /// zero, so the dialog shows its default banner.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// This returns a Win32 error code directly instead of setting the last error.
        /// </summary>
        [DllImport("credui.dll", EntryPoint = "CredUIPromptForWindowsCredentialsW", CharSet = CharSet.Unicode)]
        private static extern int CredUIPromptForWindowsCredentialsW(ref CREDUI_INFO uiInfo, int authError, ref uint authPackage,
                                                                     IntPtr inAuthBuffer, uint inAuthBufferSize,
                                                                     out IntPtr outAuthBuffer, out uint outAuthBufferSize,
                                                                     ref bool save, int flags);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredPackAuthenticationBuffer(int flags, string userName, string password,
                                                                IntPtr packedCredentials, ref int packedCredentialsSize);

        [DllImport("credui.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredUnPackAuthenticationBuffer(int flags, IntPtr authBuffer, uint authBufferSize,
                                                                  StringBuilder userName, ref int maxUserName,
                                                                  StringBuilder domainName, ref int maxDomainName,
                                                                  StringBuilder password, ref int maxPassword);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        private static extern int CredUIParseUserName(string userName, StringBuilder user, int userMaxChars,
                                                      StringBuilder domain, int domainMaxChars);

        /// <summary>
        /// The length is passed as IntPtr to match the native SIZE_T.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void ZeroMemory(IntPtr destination, IntPtr length);
    }
}
