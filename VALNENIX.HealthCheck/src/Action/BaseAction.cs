namespace VALNENIX.Action
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// A recovery action the health-check service runs when a test fails; the service calls
	/// ExecuteAction with the action ID from its configuration.
	/// </summary>
	public abstract class BaseAction
	{
		public void ExecuteAction(int actionID)
		{
			Execute(actionID);
		}

		protected abstract void Execute(int actionID);
	}

	/// <summary>
	/// A failed action; win32Error is the Windows error code behind it, where there is one.
	/// </summary>
	[Serializable]
	public class VALNENIXActionException : Win32Exception
	{
		public VALNENIXActionException(string message)
			: base(message)
		{
		}

		public VALNENIXActionException(string message, int win32Error)
			: base(win32Error, message)
		{
		}
	}
}
