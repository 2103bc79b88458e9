/*
 * Declares two COM interfaces that the runtime binds by GUID to an unmanaged object, so managed
 * code can start, stop and configure a session and register process IDs with it. Each method is
 * InternalCall with no managed body, and each call is forwarded through the COM object's vtable.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObrotroMobility
{
    /// <summary>
    /// Because the interface derives from IUnknown, methods map to vtable slots in declaration
    /// order. Reordering, inserting or removing a method makes calls land on the wrong native
    /// function.
    /// </summary>
    [ComImport]
    [Guid("78014CEF-5775-4B77-8E03-0352BA8D2F35")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISession
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT is thrown as an exception, and the declared
        /// return value is the native out-retval.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool IsSessionActive();

        [MethodImpl(MethodImplOptions.InternalCall)]
        CMP_SESSION_STATE GetSessionState();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int OpenSession();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int CloseSession();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int SetSessionOptionBool([In] CMP_SESSION_OPTION option, [In] bool value);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int GetSessionOptionBool([In] CMP_SESSION_OPTION option, out bool value);

        /// <summary>
        /// The marshaler converts the returned BSTR to a string and frees the native copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int GetErrorText([In] CMP_ERROR_ID ErrorId, [MarshalAs(UnmanagedType.BStr)] out string ErrorText);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int RegisterCMPProcess([In] uint processId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int UnregisterCMPProcess([In] uint processId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int DetectCMPProcess([In] uint processId, out bool detectFlag);
    }

    /// <summary>
    /// Casting a COM object to this type triggers QueryInterface for this separate GUID.
    /// </summary>
    [ComImport]
    [Guid("97D73E5F-6F33-4328-B380-36AC5A9FF716")]
    [TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVirtualDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: ComAliasName("ObrotroMobility.CMPRESULT")]
        int OpenSessionForProcess([In] uint processId);
    }
}
