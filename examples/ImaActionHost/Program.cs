// Example host for the recovery action (VALNENIX.Action), doing what the health-check service does when a test fails: it
// calls the action's entry with an action ID (1 remove server from load balancing, 2 stop services, 3 restart
// services, 4 reboot) and prints what was logged.
// Usage: ImaActionHost.exe <id> [<id> ...]            runs the actions one after another
//        ImaActionHost.exe <id> --while-running <id2>  requests id2 while the action id still runs
using System;
using System.Diagnostics;
using System.Threading;
using VALNENIX.Action;

namespace ImaActionHost
{
    /// <summary>
    /// Holds the first action open until the host has made its second request, as a slow service stop would;
    /// an action the second request starts runs at once.
    /// </summary>
    class HeldWrapper : ImaWrapper
    {
        public readonly ManualResetEvent Running = new ManualResetEvent(false);
        public readonly ManualResetEvent Release = new ManualResetEvent(false);

        private void Hold()
        {
            if (!Running.WaitOne(0))
            {
                Running.Set();
                Release.WaitOne();
            }
        }

        public override void RestartServices(int timeout) { Hold(); base.RestartServices(timeout); }
        public override void StopServices(int timeout) { Hold(); base.StopServices(timeout); }
        public override void RebootSystem() { Hold(); base.RebootSystem(); }
        public override void RemoveServer() { Hold(); base.RemoveServer(); }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ImaActionHost.exe <id> [<id> ...] | <id> --while-running <id2>");
                return 1;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());

            if (args.Length == 3 && args[1] == "--while-running")
            {
                HeldWrapper wrapper = new HeldWrapper();
                ImaAction held = new ImaAction(wrapper, ActionID.NULL_ACTION);
                int first = Int32.Parse(args[0]);
                Console.WriteLine("== action {0}", first);
                Thread running = new Thread(() => held.ExecuteAction(first));
                running.Start();
                wrapper.Running.WaitOne();
                Console.WriteLine("== action {0}, requested while action {1} runs", args[2], first);
                held.ExecuteAction(Int32.Parse(args[2]));
                Console.WriteLine("== action {0} goes on", first);
                wrapper.Release.Set();
                running.Join();
                return 0;
            }

            BaseAction action = new ImaAction();
            foreach (string id in args)
            {
                Console.WriteLine("== action {0}", id);
                action.ExecuteAction(Int32.Parse(id));
            }
            return 0;
        }
    }
}
