/*
 * Logging contract for the configuration tool: plain lines, info, warning, error and exception
 * entries, plus function tracing. LogFunction returns a tracker that callers can wrap around a
 * function body in a using block, so its end entry is written even when the body throws. The
 * generic tracker also carries a return value for that end entry. ILoggerImplementor adds the
 * BeginFunction and EndFunction calls a tracker can make, so one class can serve both the public
 * calls and the tracing.
 */
using System;
using System.Linq.Expressions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logging
{
    public interface ILogger
    {
        void WriteLine();
        void WriteLine(string message);
        void WriteLine(string format, params object[] args);
        
        void LogInfo(string message);
        void LogInfo(string format, params object[] args);
        
        void LogWarning(string message);       
        void LogWarning(string format, params object[] args);
        
        void LogError(string message);
        void LogError(string format, params object[] args);

        void LogException(string message);
        void LogException(Exception exception);
        void LogException(string format, params object[] args);

        IFunctionLogger LogFunction(string className, string functionName);
        IFunctionLogger LogFunction(string className, string functionName, string message);
        IFunctionLogger LogFunction(string className, string functionName, params object[] funcParams);
        /// <summary>
        /// These overloads take lambdas such as () =&gt; farmName; unlike the object overloads,
        /// each expression tree is passed along, not only its value.
        /// </summary>
        IFunctionLogger LogFunction(string className, string functionName, params Expression<Func<object>>[] funcParams);

        IFunctionLogger<T> LogFunction<T>(string className, string functionName);
        IFunctionLogger<T> LogFunction<T>(string className, string functionName, string message);
        IFunctionLogger<T> LogFunction<T>(string className, string functionName, params object[] funcParams);
        IFunctionLogger<T> LogFunction<T>(string className, string functionName, params Expression<Func<object>>[] funcParams);
   }

    /// <summary>
    /// Tracks one function call: the begin entry is written when it is created, the end entry
    /// when it is disposed.
    /// </summary>
    public interface IFunctionLogger
        : IDisposable
    {
    }

    public interface IFunctionLogger<T>
        : IFunctionLogger
    {
        /// <summary>
        /// Set this before the tracker is disposed so the end entry can include the result.
        /// </summary>
        T ReturnValue { get; set; }
    }

    public interface ILoggerImplementor
        : ILogger
    {
        /// <summary>
        /// Each overload matches a LogFunction overload, so a tracker can pass its arguments
        /// through unchanged.
        /// </summary>
        void BeginFunction(string className, string functionName);
		void BeginFunction(string className, string functionName, string message);
        void BeginFunction(string className, string functionName, params object[] funcParams);
        void BeginFunction(string className, string functionName, params Expression<Func<object>>[] funcParams);
        void EndFunction(string className, string functionName);
		void EndFunction(string className, string functionName, string message);
		/// <summary>
		/// Ends a function with its result, which lets the ReturnValue of a generic tracker reach
		/// the log.
		/// </summary>
		void EndFunction(string className, string functionName, object returnValue);
    }
}
