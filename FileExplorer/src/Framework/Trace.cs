using System;

namespace FileExplorer.Framework
{
    /// <summary>
    /// The parts of the program that write to the trace.
    /// </summary>
    public enum AppComponents
    {
        ChameleonWindowView
    }

    public enum Level
    {
        Info,
        Error
    }

    /// <summary>
    /// The program's trace: each line carries its time, level and component, and goes to the
    /// System.Diagnostics trace listeners (the debugger's output by default).
    /// </summary>
    public static class Trace
    {
        public static void WriteLine(string message, AppComponents component, Level level = Level.Info)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, component, message));
        }
    }
}
