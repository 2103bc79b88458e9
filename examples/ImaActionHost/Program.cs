// Example host for the recovery action (017), doing what the health-check service does when a test fails: it
// calls the action's entry with an action ID (1 remove server from load balancing, 2 stop services, 3 restart
// services, 4 reboot) and prints what was logged.
// Usage: ImaActionHost.exe <id> [<id> ...]  runs the actions one after another
using System;
using System.Diagnostics;
using VALNENIX.Action;

namespace ImaActionHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ImaActionHost.exe <id> [<id> ...]");
                return 1;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());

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
