using System.Linq;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke
{
    /// <summary> Defines how to access the registry </summary>
    public enum RegistryView
    {
        /// <summary>
        /// The return value depends on the application's platform. If the application runs on a 32-bit platform, accessing the HKEY_LOCAL_MACHINE\SOFTWARE registry key has no effect on the Software key accessed from a 64-bit application.
        /// </summary>
        Default = 0x0000,

        /// <summary>
        /// Access a 32-bit key from either a 32-bit or 64-bit application.
        /// </summary>
        Registry32 = 0x0200,

        /// <summary>
        /// Access a 64-bit key from either a 32-bit or 64-bit application.
        /// </summary>
        Registry64 = 0x0100,
    }
}
