using System.Security.Principal;

namespace Obrotro.ShadowPolicyUI
{
    /// <summary>
    /// Converts between account names ("DOMAIN\user") and SID strings through the operating system.
    /// A name or SID it cannot map throws IdentityNotMappedException.
    /// </summary>
    internal static class ConvUtils
    {
        public static string ConvertName2SidString(string name)
        {
            return new NTAccount(name).Translate(typeof(SecurityIdentifier)).Value;
        }

        public static string ConvertSidString2Name(string sid)
        {
            return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
        }
    }
}
