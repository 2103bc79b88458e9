// Plain stand-in for the native (C++) half of the mixed-mode COM+ registration wrapper: the native
// registration and application classes, the helpers that hand an application to them, and the
// finalizer half of CComPlusAssemblyRegistration. That half cannot be had; these hold nothing and
// do nothing, and let the managed half compile. Nothing calls the wrapper.
namespace ComPlusRegistrationWrapper
{
	public struct CComPlusApplication
	{
	}

	internal struct CComPlusRegistration
	{
	}

	internal static class NativeHelpers
	{
		internal static unsafe void AssignToApplication(CComPlusApplication* application, CComPlusApplication* zApp)
		{
		}

		internal static unsafe void AssignToRegistration(CComPlusRegistration* registration, CComPlusApplication* zApp)
		{
		}
	}

	public partial class CComPlusAssemblyRegistration
	{
		private void FinalizeNative()
		{
		}
	}
}
