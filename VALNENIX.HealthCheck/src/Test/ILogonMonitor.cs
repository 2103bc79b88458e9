namespace VALNENIX.Test
{
	using System;

	/// <summary>
	/// The session change events of the service, handed to the one subscriber set as Callback.
	/// </summary>
	public interface ILogonMonitor
	{
		ILogonSubscriber Callback { set; }
	}

	public interface ILogonSubscriber
	{
		void HandleEvent(LogonMonitorEventArgs e);
	}

	/// <summary>
	/// Session change reasons, with the values Windows gives them (WTS_SESSION_LOGON, WTS_SESSION_LOGOFF).
	/// </summary>
	public enum SessionAction
	{
		SESSION_LOGON = 5,
		SESSION_LOGOFF = 6
	}

	[Serializable]
	public class LogonMonitorEventArgs : EventArgs
	{
		public LogonMonitorEventArgs(int sessionId, SessionAction reason, DateTime eventTime)
		{
			SessionId = sessionId;
			Reason = reason;
			EventTime = eventTime;
		}

		public int SessionId { get; private set; }
		public SessionAction Reason { get; private set; }
		public DateTime EventTime { get; private set; }

		public override string ToString()
		{
			return String.Format("Session {0} {1} at {2}", SessionId, Reason, EventTime);
		}
	}
}
