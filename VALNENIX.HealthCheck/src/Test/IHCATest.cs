namespace VALNENIX.Test
{
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A test the health-check service loads and runs. A timed test returns its result from
	/// Run(timeout); a monitor (IsMonitor) is started with Run() and reports through Callback.
	/// </summary>
	public interface IHCATest
	{
		void Run();
		int Run(uint timeout);
		void Reset();
		bool IsRunning();
		bool IsMonitor { get; }
		IHCATestCallback Callback { get; set; }
		/// <summary>
		/// The test's arguments as one string, set by the service before Run.
		/// </summary>
		string Config { get; set; }
		/// <summary>
		/// The service interfaces the test needs; the service hands each in through SetInterface.
		/// </summary>
		ReadOnlyCollection<Type> GetInterfaces();
		void SetInterface(Type objType, object obj);
	}

	/// <summary>
	/// Receives a monitor's result: 0 passed, any other value failed.
	/// </summary>
	public interface IHCATestCallback
	{
		void ResultCallback(int result, string message);
	}
}
