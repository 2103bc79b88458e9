/*
 * Reads the multi-string value GpoDescriptors under HKLM\Software\Obrotro\GroupPolicy through
 * direct advapi32 calls, once in the 64-bit registry view and once in the 32-bit view, then merges
 * the names. A failure in either view is traced and yields an empty list for that view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    internal static partial class GpoDescriptors
    {
        /// <summary>
        /// The values match the Win32 KEY_* access rights. The two Wow64 flags choose which
        /// registry view RegOpenKeyEx opens.
        /// </summary>
        [Flags]
        private enum RegistryAccess
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKey = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            Wow64_64Key = 0x0100,
            Wow64_32Key = 0x0200,
            Wow64Res = Wow64_32Key | Wow64_64Key, // 0x0300
        }

        private class RegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// P/Invoke uses this constructor for returned keys, which the handle owns and closes
            /// with RegCloseKey. The private constructor wraps a predefined key without owning it,
            /// so that key is never closed.
            /// </summary>
            internal RegistryHandle() : base (true) {}
            private RegistryHandle(IntPtr handle) : base(false) { this.SetHandle(handle); }
            protected override bool ReleaseHandle() => NativeMethods.RegCloseKey(handle) == 0;
            /// <summary>
            /// This is HKEY_LOCAL_MACHINE. The unchecked int cast sign-extends, so in a 64-bit
            /// process the handle value is 0xFFFFFFFF80000002.
            /// </summary>
            internal static readonly RegistryHandle LocalMachine = new RegistryHandle(new IntPtr(unchecked((int)0x80000002)));
        }

        private static class NativeMethods
        {
            [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int RegOpenKeyEx(RegistryHandle hKey, string subKey, int options, RegistryAccess sam, out RegistryHandle hkResult);

            [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int RegQueryValueEx(RegistryHandle hKey, string valueName, IntPtr reserved, out RegistryValueKind lpType, byte[] data, ref uint lpcbData);

            [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
            public static extern int RegCloseKey(IntPtr hKey);
        }

        /// <summary>
        /// Reads the 64-bit view first. Distinct keeps one copy of a name listed in both views.
        /// </summary>
        private static IEnumerable<string> ReadDescriptorTypes() => ReadDescriptorTypes(RegistryAccess.Wow64_64Key).Concat(ReadDescriptorTypes(RegistryAccess.Wow64_32Key)).Distinct();

        private static IEnumerable<string> ReadDescriptorTypes(RegistryAccess keyType)
        {
            // A nonzero result is a Win32 error code, such as 2 when the key does not exist.
            var rc = NativeMethods.RegOpenKeyEx(RegistryHandle.LocalMachine, @"Software\Obrotro\GroupPolicy", 0, RegistryAccess.QueryValue | keyType, out var hKey);
            if (rc != 0)
            {
                Trace.WriteLine("GpoDescriptors.ReadDescriptorTypes: RegOpenKeyEx on HKLM\\Software\\Obrotro\\GroupPolicy returned " + rc);
                return new string[0];
            }
            if (hKey == null || hKey.IsInvalid)
            {
                Trace.WriteLine("GpoDescriptors.ReadDescriptorTypes: RegOpenKeyEx returned invalid key");
                return new string[0];
            }
            using (hKey)
            {
                // The first query passes no buffer, so only the size in bytes and the value type
                // come back.
                var size = 0U;
                rc = NativeMethods.RegQueryValueEx(hKey, "GpoDescriptors", IntPtr.Zero, out var valueType, null, ref size);
                // 2 is ERROR_FILE_NOT_FOUND, meaning the key exists but the value does not.
                if (rc == 2)
                {
                    Trace.WriteLine(@"GpoDescriptors.ReadDescriptorTypes: HKLM\Software\Obrotro\GroupPolicy\GpoDescriptors not found");
                    return new string[0];
                }
                // Only REG_MULTI_SZ data is parsed.
                if (valueType != RegistryValueKind.MultiString)
                {
                    Trace.WriteLine(@"GpoDescriptors.ReadDescriptorTypes: RegQueryValueEx on HKLM\Software\Obrotro\GroupPolicy\GpoDescriptors returned " + rc);
                    return new string[0];
                }
                var data = new byte[size];
                rc = NativeMethods.RegQueryValueEx(hKey, "GpoDescriptors", IntPtr.Zero, out valueType, data, ref size);
                if (rc != 0)
                {
                    Trace.WriteLine(@"GpoDescriptors.ReadDescriptorTypes: RegQueryValueEx on HKLM\Software\Obrotro\GroupPolicy\GpoDescriptors returned " + rc);
                    return new string[0];
                }
                // Data shorter than four bytes cannot hold the two terminating UTF-16 nulls.
                if (data.Length < 4)
                {
                    return new string[0];
                }
                // For names A and B, the data is A\0B\0\0 in UTF-16, ten bytes. Dropping four
                // bytes leaves A\0B, which splits into A and B.
                return System.Text.Encoding.Unicode.GetString(data, 0, data.Length - 4).Split('\0');  // trim off terminating 0 0 0 0
            }
        }
    }
}
