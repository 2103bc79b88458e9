// Example host for the logon monitor test (VALNENIX.Test.LogonMonitor), doing what the health-check service does: it sets the test's
// Config and Callback, hands in the ILogonMonitor the test asks for, runs it, then passes it session events and
// prints the result the test reports.
// Usage: LogonMonitorHost.exe "<config>" <events file>
//   events file: one event a line, "<seconds after start> <session id> logon|logoff"
using System;
using System.Diagnostics;
using System.IO;
using VALNENIX.Test;

namespace LogonMonitorHost
{
    /// <summary>
    /// Replays the given session events to the subscriber, as the service does when sessions change.
    /// </summary>
    class ReplayLogonMonitor : ILogonMonitor
    {
        private ILogonSubscriber subscriber;

        public ILogonSubscriber Callback
        {
            set { subscriber = value; }
        }

        public void Replay(string eventsFile)
        {
            DateTime start = DateTime.Now;
            foreach (string line in File.ReadAllLines(eventsFile))
            {
                string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3)
                {
                    continue;
                }
                SessionAction reason = parts[2] == "logoff" ? SessionAction.SESSION_LOGOFF : SessionAction.SESSION_LOGON;
                subscriber.HandleEvent(new LogonMonitorEventArgs(Int32.Parse(parts[1]), reason,
                                                                 start.AddSeconds(Double.Parse(parts[0]))));
            }
        }
    }

    class ResultPrinter : IHCATestCallback
    {
        public void ResultCallback(int result, string message)
        {
            Console.WriteLine("Result: {0} ({1})", result, result == 0 ? "passed" : "failed");
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: LogonMonitorHost.exe \"<config>\" <events file>");
                return 1;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());

            IHCATest test = new VALNENIX.Test.LogonMonitor.LogonMonitor();
            ReplayLogonMonitor monitor = new ReplayLogonMonitor();
            test.Config = args[0];
            test.Callback = new ResultPrinter();
            foreach (Type type in test.GetInterfaces())
            {
                if (type == typeof(ILogonMonitor))
                {
                    test.SetInterface(type, monitor);
                }
            }
            test.Run();
            Console.WriteLine("Config: {0}, running: {1}", test.Config, test.IsRunning());
            monitor.Replay(args[1]);
            return 0;
        }
    }
}
