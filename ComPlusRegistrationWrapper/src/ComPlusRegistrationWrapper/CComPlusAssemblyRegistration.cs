/*
 * Holds native pointers to an application and a registration, and passes an assigned native
 * application to whichever of the two is non-null. Disposal follows the Dispose(bool) pattern:
 * native finalization runs on every call, while managed cleanup runs only when disposing is true.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ComPlusRegistrationWrapper;
using std;

namespace ComPlusRegistrationWrapper
{
	public partial class CComPlusAssemblyRegistration : IDisposable
	{
		private unsafe CComPlusRegistration* m_pRegistration;

		private unsafe CComPlusApplication* m_pApplication;

		/// <summary>
		/// A null field skips its step, and the method returns this so assignments can be chained.
		/// </summary>
		public unsafe CComPlusAssemblyRegistration op_Assign(CComPlusApplication* zApp)
		{
			CComPlusApplication* application = m_pApplication;
			if (application != null)
			{
				NativeHelpers.AssignToApplication(application, zApp);
			}
			CComPlusRegistration* registration = m_pRegistration;
			if (registration != null)
			{
				NativeHelpers.AssignToRegistration(registration, zApp);
			}
			return this;
		}

		private void DisposeManaged()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			FinalizeNative();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
