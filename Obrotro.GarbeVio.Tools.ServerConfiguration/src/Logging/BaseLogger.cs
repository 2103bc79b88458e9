using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logging
{
    /// <summary>
    /// Base of the loggers: each entry goes to the derived class's *Core method, then on to the
    /// next logger of the chain, if any.
    /// </summary>
    public abstract class BaseLogger : ILoggerImplementor
    {
        protected const string InfoMessageFormat = "Info: {0}";
        protected const string WarningMessageFormat = "Warning: {0}";
        protected const string ErrorMessageFormat = "Error: {0}";
        protected const string ExceptionMessageFormat = "Exception: {0}";
        protected const string BeginFunctionMessageFormat = "Begin {0}.{1}({2})";
        protected const string EndFunctionMessageFormat = "End {0}.{1} = {2}";
        protected const string EndFunctionNoReturnMessageFormat = "End {0}.{1}";

        /// <summary>
        /// Null ends the chain. Each public method writes through its *Core method first and then
        /// forwards the same arguments here.
        /// </summary>
        private readonly ILogger _nextLogger;

        protected BaseLogger()
            : this(null)
        {
        }

        protected BaseLogger(ILogger nextLogger)
        {
            _nextLogger = nextLogger;
        }

        protected abstract void WriteLineCore(string message);
        protected abstract void LogInfoCore(string message);
        protected abstract void LogWarningCore(string message);
        protected abstract void LogErrorCore(string message);
        protected abstract void LogExceptionCore(string message);
        protected abstract void LogBeginFunctionCore(string className, string functionName);
        protected abstract void LogBeginFunctionCore(string className, string functionName, string message);
        protected abstract void LogBeginFunctionCore(string className, string functionName, params object[] funcParams);
        protected abstract void LogBeginFunctionCore(string className, string functionName, params Expression<Func<object>>[] funcParams);
        protected abstract void LogEndFunctionCore(string className, string functionName);
        protected abstract void LogEndFunctionCore(string className, string functionName, string message);
        protected abstract void LogEndFunctionCore(string className, string functionName, object returnValue);

        /// <summary>
        /// Uses the invariant culture so numbers and dates read the same in every log, whatever the
        /// machine's locale.
        /// </summary>
        protected static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The values separated by commas, strings in quotes.
        /// </summary>
        protected static string DefaultParamFormat(params object[] funcParams)
        {
            // A null array logs as an empty string. For example, (1, "a", null) gives 1, "a",
            // null.
            return string.Join(", ", (funcParams ?? new object[0]).Select(FormatValue).ToArray());
        }

        /// <summary>
        /// "name = value" for each expression, e.g. () => userName gives userName = "bob".
        /// </summary>
        protected static string DefaultParamFormat(params Expression<Func<object>>[] funcParams)
        {
            // Each expression is compiled and run when the entry is written. If an expression
            // throws, the exception leaves the log call.
            return string.Join(", ", (funcParams ?? new Expression<Func<object>>[0])
                .Select(expression => Format("{0} = {1}", TypeInspection.NameOf(expression), FormatValue(expression.Compile()())))
                .ToArray());
        }

        private static string FormatValue(object value)
        {
            if (value == null)
            {
                return "null";
            }
            // Strings are quoted so that an empty string shows as "" and the string "null" can be
            // told apart from a null value.
            return value is string ? '"' + (string)value + '"' : Format("{0}", value);
        }

        public void WriteLine()
        {
            WriteLine(string.Empty);
        }

        public void WriteLine(string message)
        {
            WriteLineCore(message);
            if (_nextLogger != null)
            {
                // Later loggers get the finished text. The format overloads format once and then
                // call this method.
                _nextLogger.WriteLine(message);
            }
        }

        public void WriteLine(string format, params object[] args)
        {
            WriteLine(Format(format, args));
        }

        public void LogInfo(string message)
        {
            LogInfoCore(message);
            if (_nextLogger != null)
            {
                _nextLogger.LogInfo(message);
            }
        }

        public void LogInfo(string format, params object[] args)
        {
            LogInfo(Format(format, args));
        }

        public void LogWarning(string message)
        {
            LogWarningCore(message);
            if (_nextLogger != null)
            {
                _nextLogger.LogWarning(message);
            }
        }

        public void LogWarning(string format, params object[] args)
        {
            LogWarning(Format(format, args));
        }

        public void LogError(string message)
        {
            LogErrorCore(message);
            if (_nextLogger != null)
            {
                _nextLogger.LogError(message);
            }
        }

        public void LogError(string format, params object[] args)
        {
            LogError(Format(format, args));
        }

        public void LogException(string message)
        {
            LogExceptionCore(message);
            if (_nextLogger != null)
            {
                _nextLogger.LogException(message);
            }
        }

        public void LogException(Exception exception)
        {
            // ToString includes the type, message, stack trace and inner exceptions.
            LogException(exception.ToString());
        }

        public void LogException(string format, params object[] args)
        {
            LogException(Format(format, args));
        }

        /// <summary>
        /// The begin entry is written now. The end entry is written when the returned object is
        /// disposed, so it belongs in a using block.
        /// </summary>
        public IFunctionLogger LogFunction(string className, string functionName)
        {
            BeginFunction(className, functionName);
            // False means the end entry carries no value. The generic forms pass true and log
            // ReturnValue, which is default(T) if it is never set.
            return new FunctionLogger<object>(this, className, functionName, false);
        }

        public IFunctionLogger LogFunction(string className, string functionName, string message)
        {
            BeginFunction(className, functionName, message);
            return new FunctionLogger<object>(this, className, functionName, false);
        }

        public IFunctionLogger LogFunction(string className, string functionName, params object[] funcParams)
        {
            BeginFunction(className, functionName, funcParams);
            return new FunctionLogger<object>(this, className, functionName, false);
        }

        public IFunctionLogger LogFunction(string className, string functionName, params Expression<Func<object>>[] funcParams)
        {
            BeginFunction(className, functionName, funcParams);
            return new FunctionLogger<object>(this, className, functionName, false);
        }

        public IFunctionLogger<T> LogFunction<T>(string className, string functionName)
        {
            BeginFunction(className, functionName);
            return new FunctionLogger<T>(this, className, functionName, true);
        }

        public IFunctionLogger<T> LogFunction<T>(string className, string functionName, string message)
        {
            BeginFunction(className, functionName, message);
            return new FunctionLogger<T>(this, className, functionName, true);
        }

        public IFunctionLogger<T> LogFunction<T>(string className, string functionName, params object[] funcParams)
        {
            BeginFunction(className, functionName, funcParams);
            return new FunctionLogger<T>(this, className, functionName, true);
        }

        public IFunctionLogger<T> LogFunction<T>(string className, string functionName, params Expression<Func<object>>[] funcParams)
        {
            BeginFunction(className, functionName, funcParams);
            return new FunctionLogger<T>(this, className, functionName, true);
        }

        public void BeginFunction(string className, string functionName)
        {
            LogBeginFunctionCore(className, functionName);
            // Begin and end entries reach the next logger only if it is also an
            // ILoggerImplementor. A next logger that is only an ILogger gets none of them.
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.BeginFunction(className, functionName);
            }
        }

        public void BeginFunction(string className, string functionName, string message)
        {
            LogBeginFunctionCore(className, functionName, message);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.BeginFunction(className, functionName, message);
            }
        }

        public void BeginFunction(string className, string functionName, params object[] funcParams)
        {
            LogBeginFunctionCore(className, functionName, funcParams);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.BeginFunction(className, functionName, funcParams);
            }
        }

        public void BeginFunction(string className, string functionName, params Expression<Func<object>>[] funcParams)
        {
            LogBeginFunctionCore(className, functionName, funcParams);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.BeginFunction(className, functionName, funcParams);
            }
        }

        public void EndFunction(string className, string functionName)
        {
            LogEndFunctionCore(className, functionName);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.EndFunction(className, functionName);
            }
        }

        public void EndFunction(string className, string functionName, string message)
        {
            LogEndFunctionCore(className, functionName, message);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.EndFunction(className, functionName, message);
            }
        }

        public void EndFunction(string className, string functionName, object returnValue)
        {
            LogEndFunctionCore(className, functionName, returnValue);
            var next = _nextLogger as ILoggerImplementor;
            if (next != null)
            {
                next.EndFunction(className, functionName, returnValue);
            }
        }

        /// <summary>
        /// Writes the end entry when disposed, with ReturnValue where the call has one.
        /// </summary>
        private sealed class FunctionLogger<T> : IFunctionLogger<T>
        {
            private readonly ILoggerImplementor _logger;
            private readonly string _className;
            private readonly string _functionName;
            private readonly bool _hasReturnValue;
            private bool _disposed;

            public FunctionLogger(ILoggerImplementor logger, string className, string functionName, bool hasReturnValue)
            {
                _logger = logger;
                _className = className;
                _functionName = functionName;
                _hasReturnValue = hasReturnValue;
            }

            public T ReturnValue { get; set; }

            public void Dispose()
            {
                // Repeated Dispose calls write the end entry only once.
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                if (_hasReturnValue)
                {
                    // The cast to object selects the return-value overload. Without it, a string T
                    // would bind to the message overload instead.
                    _logger.EndFunction(_className, _functionName, (object)ReturnValue);
                }
                else
                {
                    _logger.EndFunction(_className, _functionName);
                }
            }
        }
    }
}
