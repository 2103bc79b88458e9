/*
 * Creates COM objects on a named server from the CLSID of a given type, sets per-proxy
 * authentication on their interfaces, and releases them. Callers create an object with
 * GetComObjectForServer, cast it to an interface, pass it to SetClientSecurity before any call on
 * it, and hand it to ReleaseObject once done.
 */
namespace Obrotro.CMI.PSE
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    internal static class ComUtil
    {
        // When calling CoSetProxyBlanket, in parameter pwServerPrincNames to identify the 
        // server identity, COLE_DEFAULT_PRINCIPAL should be specified.  This value causes 
        // the credentials established during the call to CoInitializeSecurity to be used.
        //   http://msdn.microsoft.com/en-us/library/ms691355%28VS.85%29.aspx
        private static readonly IntPtr pServerPrincName = new IntPtr(-1);

        /// <summary>
        /// Holds the single P/Invoke declaration; the private constructor keeps the class from
        /// being instantiated.
        /// </summary>
        private class NativeMethods
        {
            [DllImport("ole32.dll")]
            public static extern int CoSetProxyBlanket(
                IntPtr pProxy,
                int dwAuthnSvc,
                int dwAuthzSvc,
                IntPtr pServerPrincName,
                int pAuthnLevel,
                int pImpLevel,
                IntPtr pAuthInfo,
                int capabilities);

            private NativeMethods()
            {
            }
        }

        internal static object GetComObjectForServer<T>(string serverName)
        {
            // The GUID of T is used as a CLSID, so T must be the COM class type, not one of its
            // interfaces.
            Guid clsid = typeof(T).GUID;

            Type type = Type.GetTypeFromCLSID(clsid, serverName, true);

            return Activator.CreateInstance(type);
        }

        internal static void ReleaseObject(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            try
            {
                // Exceptions are only traced so that a failed release inside a caller's finally
                // block cannot replace the exception that is already propagating.
                Marshal.ReleaseComObject(obj);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        internal static void SetClientSecurity<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // The returned pointer carries an added reference, which the Marshal.Release call
            // below balances; the blanket applies to the proxy for interface T only.
            IntPtr comInterface = Marshal.GetComInterfaceForObject(obj, typeof(T));
            if (comInterface == IntPtr.Zero)
            {
                throw new ArgumentException("can't get COM interface for object", "obj");
            }

            // Standard values: Windows NT authentication, no authorization service, packet privacy
            // (every call encrypted), impersonation level, and no extra capabilities.
            int RPC_C_AUTHN_WINNT = 10;
            int RPC_C_AUTHZ_NONE = 0;
            int EOAC_NONE = 0;
            int AUTHN_LEVEL_PKT_PRIVACY = 6;
            int RPC_C_IMP_LEVEL_IMPERSONATE = 3;
            int hr = NativeMethods.CoSetProxyBlanket(
                comInterface,
                RPC_C_AUTHN_WINNT,
                RPC_C_AUTHZ_NONE,
                pServerPrincName,
                AUTHN_LEVEL_PKT_PRIVACY,
                RPC_C_IMP_LEVEL_IMPERSONATE,
                IntPtr.Zero,
                EOAC_NONE);

            // The pointer is released before checking hr, so it is not leaked when
            // ThrowExceptionForHR throws.
            Marshal.Release(comInterface);
            // A negative HRESULT signals failure; success codes are ignored.
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }
}
