namespace VALNENIX.Reporting
{
	using System;
	using System.Diagnostics;
	using System.Resources;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Trace and event output of the health-check tests and actions. Everything goes to
	/// System.Diagnostics.Trace, so the host chooses the listeners (console, file or event log);
	/// events keep their entry type.
	/// </summary>
	public static class VALNENIXLogger
	{
		/// <summary>
		/// The event message texts, looked up by their key (Messages.resx).
		/// </summary>
		public static readonly ResourceManager ValnenixStringManager =
			new ResourceManager("VALNENIX.Reporting.Messages", typeof(VALNENIXLogger).Assembly);

		/// <summary>
		/// Writes the message as it is: braces in it are not taken for format items.
		/// </summary>
		public static void Trace(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
		}

		public static void Trace(string format, params object[] args)
		{
			Trace(String.Format(format, args));
		}

		public static void Debug(string message)
		{
			System.Diagnostics.Trace.WriteLine(message, "Debug");
		}

		public static void Error(string message)
		{
			System.Diagnostics.Trace.WriteLine(message, "Error");
		}

		public static void TraceEntry([CallerMemberName] string method = "")
		{
			Trace("Entering " + method);
		}

		public static void TraceExit([CallerMemberName] string method = "")
		{
			Trace("Leaving " + method);
		}

		/// <summary>
		/// Logs the message stored under msgKey, formatted with args, as an event of the given type.
		/// </summary>
		public static void LogVALNENIXEvent(string msgKey, EventLogEntryType type, params object[] args)
		{
			string message = String.Format(ValnenixStringManager.GetString(msgKey), args);
			switch (type)
			{
				case EventLogEntryType.Error:
					System.Diagnostics.Trace.TraceError(message);
					break;
				case EventLogEntryType.Warning:
					System.Diagnostics.Trace.TraceWarning(message);
					break;
				default:
					System.Diagnostics.Trace.TraceInformation(message);
					break;
			}
		}
	}
}
