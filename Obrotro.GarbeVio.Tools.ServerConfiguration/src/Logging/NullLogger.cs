using System;
using System.Linq.Expressions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logging
{
    /// <summary>
    /// A logger that writes nothing: the end of a logger chain.
    /// </summary>
    public sealed class NullLogger : BaseLogger
    {
        /// <summary>
        /// This is the only instance, because the constructor is private and the logger holds no
        /// state.
        /// </summary>
        public static readonly NullLogger Instance = new NullLogger();

        /// <summary>
        /// Chains to the base constructor with no next logger, so forwarding always stops here.
        /// </summary>
        private NullLogger()
        {
        }

        /// <summary>
        /// Every override is empty, so any entry that reaches this logger is dropped.
        /// </summary>
        protected override void WriteLineCore(string message) { }
        protected override void LogInfoCore(string message) { }
        protected override void LogWarningCore(string message) { }
        protected override void LogErrorCore(string message) { }
        protected override void LogExceptionCore(string message) { }
        protected override void LogBeginFunctionCore(string className, string functionName) { }
        protected override void LogBeginFunctionCore(string className, string functionName, string message) { }
        protected override void LogBeginFunctionCore(string className, string functionName, params object[] funcParams) { }
        protected override void LogBeginFunctionCore(string className, string functionName, params Expression<Func<object>>[] funcParams) { }
        protected override void LogEndFunctionCore(string className, string functionName) { }
        protected override void LogEndFunctionCore(string className, string functionName, string message) { }
        protected override void LogEndFunctionCore(string className, string functionName, object returnValue) { }
    }
}
