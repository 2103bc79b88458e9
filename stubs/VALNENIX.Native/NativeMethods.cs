// Stand-in for the vendor's native service helpers (VALNENIX.Native.NativeMethods: service control, shutdown
// privilege, system shutdown, session logoff, process kill). It never reboots the machine or logs anyone off:
// those requests, and each service stop and start, are only recorded (written to System.Diagnostics.Trace).
// Killing a process kills it.
using System;
using System.Diagnostics;

namespace VALNENIX.Native
{
    public static class NativeMethods
    {
        public static bool CTX_StopService(string serviceName, uint timeout, bool wait, ref bool result)
        {
            Trace.WriteLine("Service " + serviceName + " stopped (recorded by the stand-in).", "NativeMethods");
            result = true;
            return true;
        }

        public static bool CTX_StartService(string serviceName, uint timeout, bool wait, ref bool result)
        {
            Trace.WriteLine("Service " + serviceName + " started (recorded by the stand-in).", "NativeMethods");
            result = true;
            return true;
        }

        public static bool CTX_EnableShutdownPrivilege(ref bool result, ref uint lastOsError)
        {
            result = true;
            return true;
        }

        public static bool CTX_InitiateSystemShutdown(ref bool result, ref uint lastOsError)
        {
            Trace.WriteLine("System shutdown requested (recorded by the stand-in, not done).", "NativeMethods");
            result = true;
            return true;
        }

        public static bool CTX_WTSShutdownSystem(uint flags, out bool result, ref uint lastOsError)
        {
            Trace.WriteLine("Session shutdown with flags 0x" + flags.ToString("X") + " requested (recorded by the stand-in, nobody logged off).", "NativeMethods");
            result = true;
            return true;
        }

        public static bool CTX_KillProcess(uint processId, ref bool result)
        {
            try
            {
                Process.GetProcessById((int)processId).Kill();
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return true;
        }
    }
}
