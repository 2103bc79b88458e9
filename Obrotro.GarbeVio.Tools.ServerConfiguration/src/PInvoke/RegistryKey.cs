/*
 * Wraps the Win32 registry API through P/Invoke so that a hive can be opened in a chosen
 * RegistryView, its subkeys opened, and string or DWORD values written or deleted. A root wrapper
 * is built from a RegistryHive, whose numeric value serves directly as the predefined handle.
 * OpenSubKey folds the view flags into the access mask and returns a new wrapper that owns the
 * child handle. Dispose closes owned subkey handles but never the hive roots, so callers should
 * dispose each subkey they open.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Runtime.ConstrainedExecution;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke
{
    internal sealed class RegistryKey : IDisposable
    {
        /// <summary>
        /// Indexed by the low 28 bits of a RegistryHive value: LocalMachine is 0x80000002, which
        /// masks to 2 and selects "HKEY_LOCAL_MACHINE".
        /// </summary>
        private static readonly string[] s_keyNames = new[] {
                                                       "HKEY_CLASSES_ROOT",
                                                       "HKEY_CURRENT_USER",
                                                       "HKEY_LOCAL_MACHINE",
                                                       "HKEY_USERS",
                                                       "HKEY_PERFORMANCE_DATA",
                                                       "HKEY_CURRENT_CONFIG",
                                                       "HKEY_DYN_DATA" };

        private bool _disposed;
        private Win32Native.SafeRegistryHandle _hkey;
        private readonly RegistryView _view;
        private readonly bool _isPerfData;
        private readonly bool _isHiveKey;

        internal RegistryKey(RegistryHive hive, RegistryView view)
        {
            // RegistryHive values equal the predefined HKEY constants, so the enum cast to a
            // pointer is used as the handle itself.
            var hkHive = new IntPtr((int)hive);
            var hiveIndex = (int)hive & 0x0FFFFFFF;
            _isHiveKey = true;
            _isPerfData = (hive == RegistryHive.PerformanceData);
            // Only the PerformanceData handle is marked as owned, so only it gets RegCloseKey when
            // released; the other hive handles are not owned.
            _hkey = new Win32Native.SafeRegistryHandle(hkHive, _isPerfData);
            _view = view;
            KeyName = s_keyNames[hiveIndex];
        }

        private RegistryKey(Win32Native.SafeRegistryHandle hKey, string keyName, RegistryView view)
        {
            _hkey = hKey;
            KeyName = keyName;
            _view = view;
        }

        public string KeyName { get; private set; }

        public RegistryKey OpenSubKey(string subKeyName, bool writable)
        {
            var registryRights = writable
                                     ? Win32Native.SamDesired.KEY_WRITE | Win32Native.SamDesired.KEY_READ
                                     : Win32Native.SamDesired.KEY_READ;

            // RegistryView.Registry64 (0x100) and Registry32 (0x200) match the KEY_WOW64 access
            // flags, so OR-ing them in picks the registry view; Default is 0 and adds nothing.
            registryRights |= (Win32Native.SamDesired)_view;

            IntPtr result;
            var retVal = Win32Native.RegOpenKeyEx(_hkey.DangerousGetHandle(), subKeyName, 0,
                                                  registryRights, out result);

            // The handle is wrapped before the check. On failure the output is typically zero,
            // which counts as invalid, so nothing gets closed.
            var safeHandle = new Win32Native.SafeRegistryHandle(result, true);
            if (retVal == 0 && !safeHandle.IsInvalid)
            {
                return new RegistryKey(safeHandle, KeyName + "\\" + subKeyName, _view);
            }

            // Only access denied (5) and 0x542 throw; any other failure, such as a key that does
            // not exist, returns null.
            if (retVal == 0x5 || retVal == 0x542)
                throw new Win32Exception(retVal);

            return null;
        }

        public void SetValue(string name, string value)
        {
            // The byte count is the UTF-16 length plus the terminating null, so "abc" gives 3*2+2
            // = 8 bytes. A null value throws at value.Length before the call is made.
            var retVal = Win32Native.RegSetValueEx(_hkey.DangerousGetHandle(), name, 0, RegistryValueKind.String, value, value.Length * 2 + 2);
            if (retVal != 0)
                throw new Win32Exception(retVal);
        }

        public void SetValue(string name, int value)
        {
            // The DWORD is passed by reference with a size of 4 bytes.
            var retVal = Win32Native.RegSetValueEx(_hkey.DangerousGetHandle(), name, 0, RegistryValueKind.DWord, ref value, sizeof(int));
            if (retVal != 0)
                throw new Win32Exception(retVal);
        }

        public void DeleteValue(string name)
        {
            // The return code is ignored, so deleting a value that is not there, or failing to
            // delete one, is silent.
            Win32Native.RegDeleteValue(_hkey.DangerousGetHandle(), name);
        }

        /// <summary>
        /// Runs Dispose(false), which skips the performance-data close but still releases an owned
        /// subkey handle.
        /// </summary>
        ~RegistryKey()
        {
            Dispose(false);
        }

        [SecuritySafeCritical]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SecuritySafeCritical]
        private void Dispose(bool disposing)
        {
            // This makes a repeated Dispose a no-op.
            if (_disposed || _hkey == null) return;
            // Closing the predefined HKEY_PERFORMANCE_DATA handle releases the performance data;
            // this only happens on an explicit Dispose.
            if (disposing && _isPerfData)
            {
                Win32Native.SafeRegistryHandle.RegCloseKey(new IntPtr((int)RegistryHive.PerformanceData));
            }
            // Hive roots are never closed; only wrappers returned by OpenSubKey dispose their
            // handle.
            if (!_isHiveKey)
            {
                try
                {
                    _hkey.Dispose();
                }
                catch (IOException)
                {
                    // we don't care exceptions on close
                }
                finally
                {
                    // Clearing the handle makes any later Dispose return at the first check.
                    _hkey = null;
                }

            }
            _disposed = true;
        }

        // P/Invoke

        private static class Win32Native
        {
            [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
            internal static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, SamDesired samDesired, out IntPtr hkResult);

            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto)]
            internal static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, RegistryValueKind dwType, string lpData, int cbData);

            [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto)]
            internal static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, RegistryValueKind dwType, ref int lpData, int cbData);
        
            [DllImport("advapi32.dll", EntryPoint = "RegDeleteValue", CharSet = CharSet.Auto)]
            internal static extern int RegDeleteValue(IntPtr hKey, string lpValueName);

            /// <summary>
            /// The 0x20000 bit is READ_CONTROL, which both KEY_WRITE and KEY_READ include; the view
            /// flags are OR-ed into these values at run time.
            /// </summary>
            [Flags]
            public enum SamDesired
            {
                KEY_QUERY_VALUE = 0x001,
                KEY_SET_VALUE = 0x0002,
                KEY_CREATE_SUB_KEY = 0x0004,
                KEY_ENUMERATE_SUB_KEYS = 0x0008,
                KEY_NOTIFY = 0x0010,
                KEY_WRITE = 0x20000 | KEY_SET_VALUE | KEY_CREATE_SUB_KEY,
                KEY_READ = 0x20000 | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY,
            }

            /// <summary>
            /// Handles of 0 or -1 count as invalid, and ReleaseHandle runs only for owned, valid
            /// handles.
            /// </summary>
            internal sealed class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
            {
                [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
                [SuppressUnmanagedCodeSecurity]
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                internal static extern int RegCloseKey(IntPtr hKey);

                [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
                internal SafeRegistryHandle(IntPtr preexistingHandle, bool ownsHandle)
                    : base(ownsHandle)
                {
                    SetHandle(preexistingHandle);
                }

                /// <summary>
                /// Reports success only when RegCloseKey returns 0.
                /// </summary>
                protected override bool ReleaseHandle()
                {
                    return RegCloseKey(handle) == 0;
                }
            }
        }
    }
}
