namespace VALNENIX.Action
{
	using System;
	/// <summary>
	/// Constants that define the Action IDs.
	/// </summary>
	public struct ActionID
	{
		public const int NULL_ACTION			= 0;
		public const int REMOVE_SERVER			= 1;
		public const int STOP_SERVICES			= 2;
		public const int RESTART_SERVICES		= 3;
		public const int REBOOT_SERVER			= 4;
	}

	/// <summary>
	/// The seam between ImaAction and the machine, so ImaAction can run with a substitute
	/// implementation.
	/// </summary>
	public interface IImaWrapper
	{
		/// <summary>
		/// Restarts services.
		/// </summary>
		void RestartServices(int timeout);
		/// <summary>
		/// Stops services.
		/// </summary>
		void StopServices(int timeout);
		/// <summary>
		/// Reboots the system
		/// </summary>
		void RebootSystem();
		/// <summary>
		/// Removes server from load balancing.
		/// </summary>
		void RemoveServer();
	}
}
