namespace VALNENIX.Action
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.ServiceProcess;
	using System.Threading;
	using VALNENIX.Native;
	using VALNENIX.Reporting;
	using Obrotro.IMA;
	using Obrotro.IMA.RemoteAccessClient;
	using Obrotro.IMA.SubSystems;

	/// <summary>
	/// Drives the farm services through native calls; when a service will not stop within the
	/// timeout, its process is killed instead.
	/// </summary>
	public class ImaWrapper : IImaWrapper
	{
		private const uint WTS_WSD_LOGOFF = 0x00000001;
		private const uint WTS_WSD_REBOOT = 0x00000004;
		#region Service Name Constants
		private const string IMASERVICE = "IMAService";
		private const string XMLSERVICE = "ctxhttp";
		private const string WMISERVICE = "ObrotroWMIService";
		private const string IMASRVEXE = "ImaSrv";
		private const string XMLSRVEXE = "ctxxmlss";
		private const string WMISRVEXE = "ctxwmisvc";
        private const string SERVICE_REG_KEY = @"SYSTEM\CurrentControlSet\Services\";
        private const string SERVICE_STARTUP_REG_VALUE = "Start";
		#endregion
		/// <summary>
		/// Values match the registry "Start" value of a Windows service.
		/// </summary>
		internal enum ServiceStart
		{ 
			Boot		= 0x00,
			System		= 0x01,
			Automatic	= 0x02,
			Manual		= 0x03,
			Disabled	= 0x04
		};

		// The last error value set by any native method.
		private int m_lastError;

		#region Constructor
		public ImaWrapper()
		{
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Restarts services
		/// </summary>
		public virtual void RestartServices(int timeout)
		{
			bool bSuccess = false;
			bool bResult = false;
			bool wmi = false;
			bool xml = false;

			VALNENIXLogger.TraceEntry();

			// Startup types are read before anything is stopped, so only services set to automatic
			// are stopped and started again.
			wmi = IsServiceAutomatic(WMISERVICE);
			xml = IsServiceAutomatic(XMLSERVICE);

			// The Wmi and XML service need to be stopped so the ImaService can be stopped...
			if (xml == true)
			{
				bSuccess = NativeMethods.CTX_StopService(XMLSERVICE, (uint)timeout, false, ref bResult);			
				if (!bSuccess || !bResult)
				{
					try
					{
						KillProcess(XMLSRVEXE);
					}
					catch(VALNENIXActionException)
					{
						VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_UNABLE_TO_STOP_SERVICE_WARNING", EventLogEntryType.Warning, XMLSERVICE);
					}
				}
			}			

			// Stopped after the XML service; if the stop fails, the process is killed, and a
			// failed kill is only logged.
			bSuccess = NativeMethods.CTX_StopService(IMASERVICE, (uint)timeout, false, ref bResult);			
			if (!bSuccess || !bResult)
			{
				LastError =Marshal.GetLastWin32Error();
				try
				{
					KillProcess(IMASRVEXE);
				}
				catch(VALNENIXActionException)
				{
					VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_UNABLE_TO_STOP_SERVICE_WARNING", EventLogEntryType.Warning, IMASERVICE);
				}
			}
			
			// A failed start is logged but does not stop the XML and WMI services from being
			// started afterwards.
			bSuccess = NativeMethods.CTX_StartService(IMASERVICE, (uint)timeout, false, ref bResult);

			// Failing to start with with allow it, its more important to Restart the XML and Wmi Services at this point...
			if (!bSuccess || !bResult)
			{
				VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_RESTART_SERVICES_FAILURE_LOG", EventLogEntryType.Error, IMASERVICE);
			}

			// Restart the Which ever are set to Automatically restart...
			if (xml == true)
			{
				bSuccess= NativeMethods.CTX_StartService(XMLSERVICE, (uint)timeout, false, ref bResult);
				if (!bSuccess || !bResult)
				{
					VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_RESTART_SERVICES_FAILURE_LOG", EventLogEntryType.Error, XMLSERVICE);
				}
			}

			// WMI is started here even though this method never stops it.
			if (wmi == true)
			{
				bSuccess = NativeMethods.CTX_StartService(WMISERVICE, (uint)timeout, false, ref bResult);			
				if (!bSuccess || !bResult)
				{
					VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_RESTART_SERVICES_FAILURE_LOG", EventLogEntryType.Error, WMISERVICE);
				}
			}

            // bSuccess and bResult hold only the last call made, so success here reflects the
            // final start attempt, not all of them.
            if (bSuccess)
            { 
                if (bResult)
                {
                    VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_RESTART_SERVICES_LOG", EventLogEntryType.Information);
                }
            }

			VALNENIXLogger.TraceExit();
		}

		/// <summary>
		/// Stops services
		/// </summary>
		public virtual void StopServices(int timeout)
		{
			bool bSuccess = false;
			bool bResult = false;
			bool xml = false;

			VALNENIXLogger.TraceEntry();

			// Unlike RestartServices, the WMI service is left running.
			xml = IsServiceAutomatic(XMLSERVICE);

			// The XML service need to be stopped so the ImaService can be stopped...
			if (xml == true)
			{
				bSuccess = NativeMethods.CTX_StopService(XMLSERVICE, (uint)timeout, false, ref bResult);
				if (!bSuccess || !bResult)
				{
					LastError = Marshal.GetLastWin32Error();
					try
					{
						KillProcess(XMLSRVEXE);
					}
					catch(VALNENIXActionException)
					{
						VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_UNABLE_TO_STOP_SERVICE_WARNING", EventLogEntryType.Warning, XMLSERVICE);
					}
				}
			}				
				
			bSuccess = NativeMethods.CTX_StopService(IMASERVICE, (uint)timeout, false, ref bResult);
			if (!bSuccess || !bResult)
			{
				LastError = Marshal.GetLastWin32Error();
				try
				{
					bSuccess = bResult = KillProcess(IMASRVEXE);
				}
				catch(VALNENIXActionException)
				{
					VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_UNABLE_TO_STOP_SERVICE_WARNING", EventLogEntryType.Warning, IMASERVICE);
				}				
			}

			// The ImaService should now be stopped
			if ((bSuccess == true) && (bResult != false))
			{
				VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_STOP_SERVICES_LOG", EventLogEntryType.Information);				
			}
			else
			{
				throw new VALNENIXActionException(VALNENIXLogger.ValnenixStringManager.GetString("CTX_ACTION_STOP_SERVICES_FAILURE_LOG"));
			}				

			VALNENIXLogger.TraceExit();
		}

		/// <summary>
		/// Shuts the operating system down via TS API
		/// </summary>
		public virtual void RebootSystem()
		{
			bool bSuccess = false;
			bool bResult = false;
			uint lastOsError = 0;

			VALNENIXLogger.TraceEntry();	

			// Enable Force shutdown privileges
			bSuccess = NativeMethods.CTX_EnableShutdownPrivilege(ref bResult, ref lastOsError);
			// The later shutdown call depends on this privilege; without it the method throws
			// before logging anyone off.
			if ((bSuccess == true) && (bResult != false))
			{
				// Attempt to shut down terminal services in a separate thread. If it appears to be
				// semi-hung, we will give it a 3 minute timeout to complete and then kill 
				// various processes
				Thread shutdownTsThread = new Thread(new ThreadStart(ShutdownTSThread));
				// A failed logoff is only traced on this thread; Join only limits how long
				// this method waits.
				shutdownTsThread.Start();
				VALNENIXLogger.Trace("Attempting to shutdown Terminal Services. Will wait up to three 3 minutes.");
				// 180000 ms is 3 minutes. If the logoff has not finished by then, the named
				// processes are killed and the shutdown goes ahead anyway.
				if (!shutdownTsThread.Join(180000))
				{
					VALNENIXLogger.Trace("Unable to shutdown TS within a timely fashion. Attempting cleanup...");
					KillProcesses("windbg");
					KillProcesses("cdb");
					KillProcesses("devenv");
				}
				
				// Do the shutdown.
				bSuccess = NativeMethods.CTX_InitiateSystemShutdown(ref bResult, ref lastOsError);
				if (!bSuccess || !bResult)
				{
					LastError = (int)lastOsError;
					throw new VALNENIXActionException("Failed while attempting to Initiate System Shutdown on local machine", LastError);
				}
			}
			else
			{
				LastError = (int)lastOsError;
				throw new VALNENIXActionException("Failed attempting to set shutdown permission on local machine", LastError);
			}

			if ((bSuccess == true) && (bResult != false))
			{
				VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_REBOOT_SERVER_LOG", EventLogEntryType.Information);				
			}
			else
			{
				throw new VALNENIXActionException(VALNENIXLogger.ValnenixStringManager.GetString("CTX_ACTION_REBOOT_SERVER_FAILURE_LOG"));
			}				

			VALNENIXLogger.TraceExit();
		}

		/// <summary>
		/// WTS_WSD_LOGOFF only logs users off; the reboot itself comes from
		/// CTX_InitiateSystemShutdown in the caller.
		/// </summary>
		private static void ShutdownTSThread()
		{
			bool bSuccess = false;
			bool bResult = false;
			uint lastOsError = 0;
			bSuccess = NativeMethods.CTX_WTSShutdownSystem(WTS_WSD_LOGOFF, out bResult, ref lastOsError); 
			if (!bSuccess || !bResult)
			{
				VALNENIXLogger.Trace("Failed while attempting to Logoff Users via TS API WTSShudownSystem on local machine. Last Error = {0}", lastOsError);
			}
		}

		public virtual void RemoveServer()
		{
			bool retVal = false;
			IMAResult imaResult = IMAResult.Success;

			VALNENIXLogger.TraceEntry();

			try
			{
				IMARemoteAccessClient imaClient = new IMARemoteAccessClient();
				ILms lms = (ILms)imaClient.GetSAL(typeof(ILms));

				// false marks this host as not load managed, which takes it out of load balancing.
				imaResult = lms.SetServerLoadManagedState(imaClient.GetThisHost().HostId, false);
				if (imaResult.IsError)
				{
					VALNENIXLogger.Trace("Call to IMA  SetServerLoadManagedState failed. Result = {0}.", imaResult.Value.ToString());
					retVal = false;
				}
				else
				{
					retVal = true;
				}
			}
			catch(Exception)
			{
				retVal = true;
				VALNENIXLogger.Trace("RemoveServer(): Went to remove server from Load Balancing but IMA not responsive. Removal defaulted.");
			}

			if (retVal)
			{
				VALNENIXLogger.LogVALNENIXEvent("CTX_ACTION_REMOVE_SERVER_LOG", EventLogEntryType.Information);
			}
			else
			{
				throw new VALNENIXActionException(string.Format(VALNENIXLogger.ValnenixStringManager.GetString("CTX_ACTION_REMOVE_SERVER_FAILURE_LOG"), imaResult.Value.ToString()));
			}

			VALNENIXLogger.TraceExit();
		}

		#endregion
	
		#region Private Methods
	
		/// <summary>
		/// Performs an process "Force" operation on the given process.
		/// </summary>
		private bool KillProcess (string processName)
		{
			bool bSuccess = false;
			bool bResult = false;
            
			// Obtain the process id based upon the given process name and "Stop" the process...
			Process[] processArray;
			processArray = Process.GetProcessesByName(processName);

			if (processArray.Length ==0)
			{
				VALNENIXLogger.Trace("Unable to find process {0}, continuing.",processName);
				return true;
			}

			uint processId = (uint)processArray[0].Id;
   
			VALNENIXLogger.Trace("Stopping service {0} failed:  attempting to kill process ID {1}.", processName, processId);			
			bSuccess = NativeMethods.CTX_KillProcess(processId, ref bResult);

			if (!bSuccess || !bResult)
			{
				LastError = Marshal.GetLastWin32Error();
				throw new VALNENIXActionException (string.Format("Failed to kill process {0} with pid {1}", processName, processId), LastError);
			}

			return bSuccess;
		}

		/// <summary>
		/// Kills every process with this name. A failure is only traced, and the return value
		/// reflects the last kill attempt only.
		/// </summary>
		private bool KillProcesses (string processName)
		{
			bool bSuccess = false;
			bool bResult = false;
            
			// Obtain the process id based upon the given process name and "Stop" the process...
			Process[] processArray;
			processArray = Process.GetProcessesByName(processName);

			if (processArray.Length ==0)
			{
				VALNENIXLogger.Trace("Unable to find process {0}, continuing.", processName);
				return true;
			}

			foreach (Process procInfo in processArray)
			{
				bSuccess = NativeMethods.CTX_KillProcess((uint)procInfo.Id, ref bResult);
				if (!bSuccess || !bResult)
				{
					LastError = Marshal.GetLastWin32Error();
					VALNENIXLogger.Trace("Failed to kill process {0} with pid {1}. Last Error = {2}",
						procInfo.ProcessName, procInfo.Id, LastError);
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// Returns true if the named service exists and the startup type is
		/// automatic.
		/// </summary>
		private bool IsServiceAutomatic (string serviceName)
		{
			bool	retVal = false;
			try
			{
                ServiceController2 sc = new ServiceController2(serviceName);
				if (sc.ServiceStart == ServiceStart.Automatic)
				{
					retVal = true;
				}
				else
				{
					retVal = false;
				}
			}
			catch (Exception)
			{
				// If the service does not exist, then we will presume that it does
				// not need to be restarted. Do not log any errors or increment any
				// warning count.
			}

			return retVal;
		}

		#endregion
		#region Properties
		/// <summary>
		/// Holds the last native error recorded; both reading and writing only use the field.
		/// </summary>
		private int LastError
		{ 
			get
			{
				return m_lastError;
			}
			set
			{
				m_lastError = value;
			}
		}

		internal class ServiceController2 : ServiceController
		{
			public ServiceController2(string name) : base(name)
			{
			}

			public ServiceStart ServiceStart
			{
				get
				{
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SERVICE_REG_KEY + ServiceName);
                    // The cast assumes the "Start" value is a DWORD; a missing key or value
                    // throws, which IsServiceAutomatic catches.
                    ServiceStart ret = (ServiceStart)regKey.GetValue(SERVICE_STARTUP_REG_VALUE);
                    regKey.Close();
                    regKey = null;
                    return ret;
				}
			}
		}
		#endregion
	}
}
