/*
 * Wraps native IMA configuration calls from XpConfigSupport.dll, ImaDirect.dll and
 * ImaRpcClient.dll behind instance methods that log each call and rethrow any exception after
 * logging it. A static constructor first appends install directories read from the registry to the
 * process PATH, so the loader can find those libraries when an import is first called. Each public
 * method other than the constructor opens a logging scope, calls imports in the nested
 * UnsafeMethods32 class, and where a status code comes back, compares it with that import's
 * success rule, usually turning a failure into a ServerConfigurationException. UninstallImaService
 * depends on GetSubSystemUninstallSequence, which copies a natively allocated array of subsystem
 * ids into managed memory before they are uninstalled in that order.
 */
using System;
using System.Linq;
using System.Text;
using Unity;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke
{
    /// <summary>
    /// Class to wrap unmanaged calls to NativeImaMethods
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class UnsafeNativeImaMethods
    {
        /// <summary>
        /// Class name
        /// </summary>
        private const string ClassName = "NativeImaMethods";

        /// <summary>
        /// Unity container object
        /// </summary>
        private readonly IUnityContainer _container;

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Runs once, before the first instance is created, and appends each registry-held
        /// directory to this process's PATH. DllImport libraries load when an import is first
        /// called, and the Windows search order includes PATH, so this must happen before any
        /// UnsafeMethods32 call. A missing key or value leaves PATH unchanged for that entry.
        /// </summary>
        static UnsafeNativeImaMethods()
        {
            AddRegistryValueToPath(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "Directory");
            AddRegistryValueToPath(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "InstallDirectory");
            AddRegistryValueToPath(@"HKEY_LOCAL_MACHINE\Software\Obrotro\Install", "ObrotroSystemfolder");
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">Unity container object</param>
        public UnsafeNativeImaMethods(IUnityContainer container)
        {
            _container = container;
            // The container must be non-null and able to resolve ILogger, because every method
            // below logs through _logger.
            _logger = _container.Resolve<ILogger>();

            // The empty using block only opens and disposes a logging scope for the constructor
            // itself.
            using (_logger.LogFunction(ClassName, ClassName))
            {
            }
        }

        /// <summary>
        /// Create MSAccess database
        /// </summary>
        /// <param name="driverName">Driver name to be used</param>
        /// <param name="pathToMDB">Path to MDB file</param>
        /// <param name="pathToDsn">Path to DSN file</param>
        /// <param name="dsnName">DSN name</param>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void CreateAccessDatabase(string driverName, string pathToMDB, string pathToDsn, string dsnName)
        {
            bool dbCreatedOk;
            
            // Each lambda supplies one argument value to the logging scope, which is disposed when
            // the block exits, including when an exception leaves it.
            using (_logger.LogFunction(ClassName, "CreateAccessDatabase", () => driverName, () => pathToMDB, () => pathToDsn, () => dsnName))
            {
                try
                {
                    // This import reports success as a bool; false becomes a CannotCreateLocalLhc
                    // exception with no native code attached.
                    dbCreatedOk = UnsafeMethods32.XPConfig_CreateAccessDatabase(driverName, pathToMDB, pathToDsn, dsnName);

                    if (dbCreatedOk == false)
                    {
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.CannotCreateLocalLhc, ExceptionStrings.CannotCreateLocalLhc);
                    }
                }
                catch (Exception ex)
                {
                    // Catches native-call exceptions as well as the ServerConfigurationException
                    // thrown inside the try, logs it, then rethrows with a bare throw so the
                    // original stack trace is kept; the other methods repeat this pattern.
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Verify a farm name
        /// </summary>
        /// <param name="creatingFarm">True when creating a farm, false otherwise</param>
        /// <param name="farmName">Farm name</param>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void VerifyFarmName(bool creatingFarm, string farmName)
        {
            int createFarm;
            int imaResult;

            using (_logger.LogFunction(ClassName, "VerifyFarmName", () => creatingFarm, () => farmName))
            {
                // true maps to 1 and false to 3 for the native CreateFarm argument.
                createFarm = (creatingFarm ? 1 : 3);

                try
                {
                    // Only the farm name is supplied; host, user and password are passed as null.
                    // Failure is judged by sign, so zero or any positive return is accepted.
                    imaResult = UnsafeMethods32.VerifyFarmName(createFarm, farmName, null, null, null);

                    // 0 for VarifyFarmName means 'success'
                    if (UnsafeMethods32.IMA_Failed(imaResult))
                    {
                        // The failing code is included in the exception message.
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.VarifyFarmFailed, ExceptionStrings.VarifyFarmFailed(imaResult));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Initialize the Ima tree
        /// </summary>
        /// <param name="creatingFarm">True if creating farm, false if joining farm</param>
        /// <param name="farmName">Farm name</param>
        /// <param name="suName">Name of the administrator for the server join</param>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void InitializeImaTree(bool creatingFarm, string farmName, string suName)
        {
            UnsafeMethods32.farmaction action;
            byte imaResult;

            // suName is passed to the native call but is not given to the logging scope.
            using (_logger.LogFunction(ClassName, "InitializeImaTree", () => creatingFarm, () => farmName))
            {
                try
                {
                    // Only creating_farm or joining_farm can be chosen here; this method never
                    // passes the other farmaction values.
                    action = (creatingFarm ? UnsafeMethods32.farmaction.creating_farm : UnsafeMethods32.farmaction.joining_farm);
                    // Password and database name are passed as null. The result is a byte rather
                    // than an IMA code, so IMA_Failed is not used, and any value other than 1,
                    // such as 0 or 2, throws.
                    imaResult = UnsafeMethods32.InitializeIMATree2W(farmName, suName, null, null, action);
                    // 1 for InitializeIMATree2W means 'success'
                    if (imaResult != 1)
                    {
                        // No native code is available for this message, so it points to the event
                        // log instead.
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.InitializeImaTreeFailed, ExceptionStrings.InitializeImaTreeFailed(ExceptionStrings.CheckEventLog));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Set the default Obrotro Administrator
        /// </summary>
        /// <param name="userName">User name to be set</param>
        /// <param name="domain">Domain name to be set</param>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void SetDefaultObrotroAdmin(string userName, string domain)
        {
            int imaResult;

            using (_logger.LogFunction(ClassName, "SetDefaultObrotroAdmin", () => userName, () => domain))
            {
                try
                {
                    // The sign rule of IMA_Failed applies, so a positive return passes just as
                    // zero does.
                    imaResult = UnsafeMethods32.XPConfig_SetDefaultObrotroAdmin(userName, domain);
                    // 0 for XPConfig_SetDefaultObrotroAdmin means ‘success’
                    if (UnsafeMethods32.IMA_Failed(imaResult))
                    {
                        // The message carries both the raw code and the event log hint.
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.SetDefaultObrotroAdminFailed, ExceptionStrings.SetDefaultObrotroAdminFailed(imaResult, ExceptionStrings.CheckEventLog));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Set the add Local Administrator
        /// </summary>
        /// <param name="userName">User name to be set</param>
        /// <param name="domain">Domain name to be set</param>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void SetAddLocalAdmin(string userName, string domain)
        {
            int imaResult;
            
            using (_logger.LogFunction(ClassName, "SetAddLocalAdmin", () => userName, () => domain))
            {
                try
                {
                    // The third argument, 1, is the import's bAddLocalAdmins flag; failure uses
                    // the same sign rule as SetDefaultObrotroAdmin.
                    imaResult = UnsafeMethods32.XPConfig_SetAdminUser(userName, domain, 1);
                    // 0 for XPConfig_SetAdminUser means ‘success’
                    if (UnsafeMethods32.IMA_Failed(imaResult))
                    {
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.SetAddLocalAdminFailed, ExceptionStrings.SetAddLocalAdminFailed(imaResult, ExceptionStrings.CheckEventLog));
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Uninstalls the IMA service
        /// </summary>
        /// <exception cref="ServerConfigurationException">A ServerConfigurationException error occured</exception>
        public void UninstallImaService(HostId hostId)
        {
            // If the sequence lookup fails, it returns an empty array, so the loop runs zero times
            // and the method returns without uninstalling anything or throwing.
            SubSysId[] subSystemUninstallSequence;
            
            int imaResult;

            using (_logger.LogFunction(ClassName, "UninstallImaService", () => hostId))
            {
                try
                {
                    // Get hostId dependant subsys uninstall sequence
                    subSystemUninstallSequence = GetSubSystemUninstallSequence(hostId);

                    // Loop over subsystems and uninstall in order
                    for (int i = 0; i < subSystemUninstallSequence.Length; i++)
                    {
                        // HostId and SubSysId are passed as their underlying uint and ushort
                        // values. The native order is kept, and a throw ends the loop, so later
                        // subsystems are not attempted.
                        imaResult = UnsafeMethods32.IMA_Uninstall((uint)hostId, (ushort)subSystemUninstallSequence[i]);

                        // 0 for IMA_Uninstall means 'success'
                        // IMA_RESULT_NO_REPLY_SENT is also accepted
                        if (UnsafeMethods32.IMA_Failed(imaResult) && imaResult != UnsafeMethods32.IMA_RESULT_NO_REPLY_SENT)
                        {
                            // Test for errors that are non-fatal
                            // SubSysId.ID_IMAWORKERGROUP - IMA_RESULT_ENTRY_NOT_FOUND
                            // SubSysId.ID_BROWSER        - IMA_RESULT_NOT_IMPLEMENTED

                            _logger.LogWarning("UnsafeMethods32.IMA_Uninstall returned error on SubSystemID " + (ushort)subSystemUninstallSequence[i] + " returned " + imaResult.ToString("X"));

                            // A failure is tolerated only for two exact pairs, and the warning
                            // above is written even for them. Through MakeImaResult,
                            // ENTRY_NOT_FOUND is 0x80000007 and NOT_IMPLEMENTED is 0x80000009.
                            // ID_BROWSER returning 0x80000009 passes the outer test but fails the
                            // inner one, so the loop continues. ID_BROWSER returning 0x80000007
                            // passes both tests and throws.
                            if (subSystemUninstallSequence[i] != SubSysId.ID_IMAWORKERGROUP || imaResult != UnsafeMethods32.IMA_RESULT_ENTRY_NOT_FOUND)
                            {
                                if (subSystemUninstallSequence[i] != SubSysId.ID_BROWSER || imaResult != UnsafeMethods32.IMA_RESULT_NOT_IMPLEMENTED)
                                {
                                    throw new ServerConfigurationException(ServerConfigurationErrorCode.UninstallImaServiceFailed, ExceptionStrings.UninstallImaServiceFailed(imaResult));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }
        /// <summary>
        /// Asks the native layer for the uninstall order of subsystems on the given host and copies
        /// it into a managed array. A failing code is not thrown; the method returns an empty array
        /// instead. Exceptions are logged and rethrown, and the finally block releases the native
        /// buffer on every path once a non-zero pointer has come back.
        /// </summary>
        public SubSysId[] GetSubSystemUninstallSequence(HostId hostId)
        {
            using (IFunctionLogger<SubSysId[]> log = _logger.LogFunction<SubSysId[]>(ClassName, "GetSubSystemUninstallSequence", () => hostId))
            {
                // Starts at zero so the finally block frees nothing if the native call fails
                // before writing the pointer.
                IntPtr ppSubsysSeqArray = IntPtr.Zero;

                try
                {
                    SubSysId[] subSysSeqArray = new SubSysId[0];
                    uint pSeqArrayCount;

                    // On success, the out parameters hold a count and a pointer to that many
                    // 16-bit ids.
                    int imaResult = UnsafeMethods32.IMA_GetSubsysUninstallSeq((uint)hostId, out pSeqArrayCount, out ppSubsysSeqArray);

                    if (UnsafeMethods32.IMA_Succeeded(imaResult))
                    {
                        // A count of zero gives an empty array and no reads. Each element is read
                        // at byte offset i*2 with ReadInt16 and cast through ushort, so an id
                        // stored as 0xFFFF reads as -1 and becomes 65535 (ID_RESERVED_H). Ids with
                        // no named member still convert without error.
                        subSysSeqArray = new SubSysId[(int)pSeqArrayCount];

                        for (int i = 0; i < pSeqArrayCount; i++)
                        {
                            // 2 bytes is size of SubSysID
                            subSysSeqArray[i] = (SubSysId)(ushort)Marshal.ReadInt16(ppSubsysSeqArray, i * sizeof(short));
                        }
                    }

                    // Records the array as the logged return value and returns it in one
                    // expression.
                    return log.ReturnValue = subSysSeqArray;
                }
                catch (Exception ex)
                {
                    // Logs and rethrows, and the finally block below still runs.
                    _logger.LogException(ex);
                    throw;
                }
                finally
                {
                    if (ppSubsysSeqArray != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ppSubsysSeqArray);
                    }
                }
            }
        }

        // Gets the encrypted value from the a collection of boolean values
        // Value can then be passed to the CAE Settings Registry Key(WinFarm) ShadowingRestrictions
        public byte[] EncryptShadowRestriction(bool prohibitShadowing, bool prohibitRemoteControlShadowing, bool forceShadowPopup, bool forceShadowLogging)
        {
            using (_logger.LogFunction(ClassName, "EncryptShadowRestriction", () => prohibitShadowing, () => prohibitRemoteControlShadowing, () => forceShadowPopup, () => forceShadowLogging))
            {
                try
                {
                    // The four flags go to the native encoder as Win32 BOOLs and come back as one
                    // uint.
                    uint shadowPolicyValue = UnsafeMethods32.XPConfig_EncryptShadowRestriction(prohibitShadowing, prohibitRemoteControlShadowing, forceShadowPopup, forceShadowLogging);

                    // GetBytes yields 4 bytes in machine byte order; on little-endian hardware, a
                    // value of 0x00000005 becomes 05 00 00 00.
                    return BitConverter.GetBytes(shadowPolicyValue);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads one string value from a full registry path and, if it is non-empty, appends it to
        /// this process's PATH after a ';' separator. Only the process environment changes, not the
        /// machine or user settings.
        /// </summary>
        private static void AddRegistryValueToPath(string registryPath, string valueName)
        {
            string installDirectoryPath = string.Empty;

            try
            {
                // GetValue returns null when the key is absent, and the supplied default,
                // string.Empty, when only the value is absent. A non-string value makes the cast
                // throw, and that exception, like any registry access error, is swallowed and
                // leaves the path empty.
                installDirectoryPath = (string)Microsoft.Win32.Registry.GetValue(registryPath, valueName, string.Empty);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(installDirectoryPath) == false)
            {
                string currentPath = Environment.GetEnvironmentVariable("PATH");

                // Appends without checking for an existing entry. If PATH is unset, the result is
                // ';' followed by the directory.
                Environment.SetEnvironmentVariable("PATH", currentPath + ";" + installDirectoryPath);
            }
        }

        /// <summary>
        /// Holds the raw P/Invoke signatures and the IMA result-code helpers. Codes are laid out
        /// like HRESULTs, with severity in bit 31, the facility shifted into bits 16 and up, and
        /// the specific code in the low bits, so error codes are negative ints.
        /// </summary>
        internal static class UnsafeMethods32
        {
            /// <summary>
            /// Represents the specific reason of the information type.
            /// These bits correspond to the Facility enumeration.
            /// </summary>
            private enum Facility
            {
                /// <summary>
                /// MakeImaResult shifts these numbers left 16 bits; the result constants below use
                /// only System.
                /// </summary>
                System = 0,
                Distribution = 4,
                User = 19,
                Admin = 22,
                Directory = 6,
                Runtime = 45,
                Lms = 17,
                Printer = 38,
                RemoteAccess = 48,
                ImaRpc = 55,
            }

            /// <summary>
            /// The two values below represent the information type.
            /// SUCCESS (00000000) - Success
            /// ERROR (80000000) - Error
            /// </summary>
            private enum Severity : uint
            {
                Success = 0x00000000,
                /// <summary>
                /// Error sets bit 31, so any code built with it is negative as an int, which is
                /// what IMA_Failed tests.
                /// </summary>
                Error = 0x80000000
            }

            /// <summary>
            /// Passed by value as its int value to InitializeIMATree2W, so the numbers are what the
            /// native call receives and must not be renumbered.
            /// </summary>
            public enum farmaction
            {
                creating_farm = 0,
                joining_farm = 1,
                upgrading_server = 2,
                repairing_server = 3,
                action_invalid = 4
            };

            /// <summary>
            /// IMA method result code: Success
            /// </summary>
            public static readonly int IMA_RESULT_SUCCESS = MakeImaResult(Severity.Success, Facility.System, 0);
            /// <summary>
            /// IMA method result code: Entry not found
            /// </summary>
            public static readonly int IMA_RESULT_ENTRY_NOT_FOUND = MakeImaResult(Severity.Error, Facility.System, 7);
            /// <summary>
            /// IMA method result code: Not implemented
            /// </summary>
            public static readonly int IMA_RESULT_NOT_IMPLEMENTED = MakeImaResult(Severity.Error, Facility.System, 9);
            /// <summary>
            /// IMA method result code: Access denied
            /// </summary>
            public static readonly int IMA_RESULT_ACCESS_DENIED = MakeImaResult(Severity.Error, Facility.System, 22);
            /// <summary>
            /// IMA method result code: No reply sent
            /// </summary>
            public static readonly int IMA_RESULT_NO_REPLY_SENT = MakeImaResult(Severity.Error, Facility.System, 45);
            /// <summary>
            /// The per-parameter LPStr attributes override CharSet, so these strings are sent as
            /// ANSI. The bool return is read as a 4-byte Win32 BOOL by default.
            /// </summary>
            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern bool XPConfig_CreateAccessDatabase(
                                    [MarshalAs(UnmanagedType.LPStr)] string pszDriverName,
                                    [MarshalAs(UnmanagedType.LPStr)] string pszPathToMDB,
                                    [MarshalAs(UnmanagedType.LPStr)] string pszPathToDsn,
                                    [MarshalAs(UnmanagedType.LPStr)] string pszDSNName);

            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern short CreateDatabaseOnSQL(
                                    [MarshalAs(UnmanagedType.LPStr)] string DBName,
                                    [MarshalAs(UnmanagedType.LPStr)] string DBFileName,
                                    [MarshalAs(UnmanagedType.LPStr)] string LogFileName,
                                    [MarshalAs(UnmanagedType.LPStr)] string DSNFile,
                                    [MarshalAs(UnmanagedType.LPStr)] string InstanceName);

            /// <summary>
            /// VerifyFarmName supplies only CreateFarm and farmname; the string arguments go as
            /// ANSI through LPStr.
            /// </summary>
            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern int VerifyFarmName(
                                    int CreateFarm,
                                    [MarshalAs(UnmanagedType.LPStr)] string farmname,
                                    [MarshalAs(UnmanagedType.LPStr)] string host,
                                    [MarshalAs(UnmanagedType.LPStr)] string user,
                                    [MarshalAs(UnmanagedType.LPStr)] string password);

            /// <summary>
            /// Takes wide strings and returns one byte, which InitializeImaTree compares with 1;
            /// the farmaction argument is passed as its int value.
            /// </summary>
            [DllImport("ImaDirect.dll", CharSet = CharSet.Unicode)]
            public static extern byte InitializeIMATree2W(
                                    [MarshalAs(UnmanagedType.LPWStr)] string farmName,
                                    [MarshalAs(UnmanagedType.LPWStr)] string suName,
                                    [MarshalAs(UnmanagedType.LPWStr)] string passwd,
                                    [MarshalAs(UnmanagedType.LPWStr)] string DatabaseName,
                                    farmaction action);

            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern int XPConfig_SetDefaultObrotroAdmin(
                                    [MarshalAs(UnmanagedType.LPWStr)] string pszUserName,
                                    [MarshalAs(UnmanagedType.LPWStr)] string pszDomain);

            /// <summary>
            /// bAddLocalAdmins is marshaled as a single byte, and SetAddLocalAdmin passes 1.
            /// </summary>
            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern int XPConfig_SetAdminUser(
                                    [MarshalAs(UnmanagedType.LPWStr)] string UserName,
                                    [MarshalAs(UnmanagedType.LPWStr)] string Domain,
                                    byte bAddLocalAdmins);

            /// <summary>
            /// Called once per subsystem in the sequence, with the HostId value and one SubSysId
            /// value.
            /// </summary>
            [DllImport("ImaRpcClient.dll", CharSet = CharSet.Unicode)]
            public static extern int IMA_Uninstall(
                                    uint hostID,
                                    ushort subsysID);

            /// <summary>
            /// Returns an IMA code and, through the out parameters, a count and a pointer to a
            /// native array of 16-bit subsystem ids, which GetSubSystemUninstallSequence reads and
            /// then frees.
            /// </summary>
            [DllImport("ImaRpcClient.dll", CharSet = CharSet.Unicode)]
            public static extern int IMA_GetSubsysUninstallSeq(
                                    uint hid,
                                    out uint pSeqArrayCount,
                                    out IntPtr ppSubsysSeqArray);

            /// <summary>
            /// Each flag is sent as a 4-byte BOOL, and the returned uint is what
            /// EncryptShadowRestriction converts to bytes.
            /// </summary>
            [DllImport("XpConfigSupport.dll", CharSet = CharSet.Unicode)]
            public static extern uint XPConfig_EncryptShadowRestriction(
                            [MarshalAs(UnmanagedType.Bool)] bool ShadowDisabled
                            , [MarshalAs(UnmanagedType.Bool)] bool ShadowNeverInput
                            , [MarshalAs(UnmanagedType.Bool)] bool ShadowAlwaysNotify
                            , [MarshalAs(UnmanagedType.Bool)] bool ShadowForceLogging
            );

            /// <summary>
                                      /// A static method of encapsulating and converting IMA method result information
                                      /// </summary>
                                      /// <param name="severity">Result severity</param>
                                      /// <param name="facility">The facility code of the result</param>
                                      /// <param name="code">The specific code of the result</param>
                                      /// <returns>The converted IMA method result</returns>
            private static int MakeImaResult(Severity severity, Facility facility, int code)
            {
                // Shift binds tighter than |, so the facility moves to bits 16 and up before the
                // parts are combined. For Error, System and 7 this gives 0x80000000 | 0 | 7 =
                // 0x80000007, a negative int; Success, System and 0 gives 0. A code of 65536 or
                // more would overlap the facility bits.
                return (int)severity | (int)facility << 16 | code;
            }

            /// <summary>
            /// Determines whether the specified IMA method result indicates success
            /// </summary>
            /// <param name="imaResult">IMA method result to test</param>
            /// <returns>true if the specified HRESULT indicates success; otherwise, false</returns>
            public static bool IMA_Succeeded(int imaResult)
            {
                // Any non-negative value counts as success, including nonzero success-severity
                // codes.
                return imaResult >= 0;
            }

            /// <summary>
            /// Determines whether the specified IMA method result indicates failure
            /// </summary>
            /// <param name="imaResult">IMA method result to test</param>
            /// <returns>true if the specified HRESULT indicates failure; otherwise, false</returns>
            public static bool IMA_Failed(int imaResult)
            {
                // A negative value means bit 31, the Error severity, is set. Zero and positive
                // codes count as success, the exact complement of IMA_Succeeded.
                return imaResult < 0;
            }

        }

        /// <summary>
        /// IMA host identifiers
        /// </summary>
        public enum HostId : uint
        {
            /// <summary>
            /// Each value is cast to uint when passed to IMA_Uninstall and
            /// IMA_GetSubsysUninstallSeq.
            /// </summary>
            Unknown = 0u,
            Local = 2147483649u,
            Broadcast = 2147483651u,
            BroadcastZone = 2147483652u,
            Best = 2147483654u,
            ZoneMaster = 2147483656u,
        }

        /// <summary>
        /// IMA subsystem identifiers
        /// </summary>
        public enum SubSysId : ushort
        {
            /// <summary>
            /// Values go to IMA_Uninstall as ushort and are read back from native memory as ushort.
            /// Casting a read value to this enum does not check that it names a member.
            /// </summary>
            ID_BASE_PLUGIN = 16384,
            ID_AdminMgr_PLUGIN = 16385,
            ID_PluginMgr_PLUGIN = 16386,
            ID_TraceMgr_PLUGIN = 16387,
            ID_ViewMgr_PLUGIN = 16388,
            ID_FolderMgr_PLUGIN = 16390,
            ID_Sample_PLUGIN = 20479,
            ID_RESERVED_H = 65535,
            ID_RESERVED_L = 0,
            ID_SUBSCRIBERS = 1,
            ID_EVERYONE = 2,
            ID_EVENTCHANNEL = 3,
            ID_DISTRIBUTION = 4,
            ID_TRANSPORT = 5,
            ID_DIRECTORY = 6,
            ID_IMA_SERVER = 7,
            ID_MF_SERVER = 8,
            ID_REGDIR = 9,
            ID_LICENSE = 10,
            ID_PN = 11,
            ID_BALANCE = 12,
            ID_APPLICATION = 13,
            ID_CAPtoIMA = 14,
            ID_VIDEO = 15,
            /// <summary>
            /// UninstallImaService tolerates this subsystem failing with
            /// IMA_RESULT_NOT_IMPLEMENTED.
            /// </summary>
            ID_BROWSER = 16,
            ID_LMS = 17,
            ID_RELATIONSHIP = 18,
            ID_USER = 19,
            ID_GROUP = 20,
            ID_UNIX_SERVER = 21,
            ID_ADMINTOOL = 22,
            ID_CRMS_MONITOR = 23,
            ID_TRANSPORTINTERNAL = 24,
            ID_GEMINI = 25,
            ID_SAMPLE = 26,
            ID_IMA_SERVERTEST = 27,
            ID_COMSRV = 28,
            ID_MFAPP = 29,
            ID_DBAPI = 30,
            ID_IMATS = 31,
            ID_AAMS = 32,
            ID_WINDRVSS = 33,
            ID_TAPI = 34,
            ID_MAPI = 35,
            ID_IMS_SERVER = 36,
            ID_DYNAMIC_DATA = 37,
            ID_PRINTER = 38,
            ID_FILESS = 39,
            ID_SERVICE_LOCATOR = 40,
            ID_SUBSCRIPTION_MGR = 41,
            ID_SHADOW = 42,
            ID_LOGFILESS = 43,
            ID_VFSS = 44,
            ID_RUNTIME = 45,
            ID_DYNAMIC_STORE = 45,
            ID_TEST_SUBSYSTEM = 47,
            ID_REMOTE_ACCESS = 48,
            ID_HOST_RESOLVER = 45,
            ID_SYSTEM = 50,
            ID_ZONE_MANAGER = 45,
            ID_ALERTSHANDLER = 52,
            ID_EXTERN_APP = 53,
            ID_MSGTEST = 54,
            ID_IMARPC = 55,
            ID_IMALICRPC = 56,
            ID_IMAMFRPC = 57,
            ID_RM_BILLING = 58,
            ID_RM_APPLICATION = 59,
            ID_RM_SERVER = 60,
            ID_RM_ANALYZE = 61,
            ID_RM_LOGGING = 62,
            ID_RM_REPORTS = 63,
            ID_CONTENT = 64,
            ID_NDSDRVSS = 65,
            ID_RM_SUMMARYDB = 66,
            ID_POLICY = 67,
            ID_EXTERNSTORAGE = 69,
            ID_AIE = 68,
            ID_SMA = 70,
            ID_PROFILE = 71,
            ID_RADESESSIONSS = 72,
            ID_RADEAPP = 73,
            ID_RADESERVER = 74,
            ID_VOYAGERAGENT = 75,
            ID_CAESERVERSS = 76,
            ID_SAMPLE1SS = 136,
            ID_CDS = 256,
            ID_CDSCONTROLLER = 257,
            ID_DELEGATEDADMINTESTFORFOLDER = 1793,
            ID_DELEGATEDADMINTESTFOROBJECT = 1794,
            ID_DELEGATEDADMINTESTFORSESSION = 1795,
            /// <summary>
            /// UninstallImaService tolerates this subsystem failing with
            /// IMA_RESULT_ENTRY_NOT_FOUND.
            /// </summary>
            ID_IMAWORKERGROUP = 77,
            ID_ACTIVE_DIRECTORY_MGMT = 78,
            ID_SESSIONS = 1799,
        }
    }
}
