using System;
using System.Runtime.InteropServices;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine
{
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", SetLastError = true)]
        internal static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr LocalFree(IntPtr hMem);
    }
}
