using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logging
{
    /// <summary>
    /// LogFunction forms that take the function name from the calling member.
    /// </summary>
    public static class LoggerExtensions
    {
        /// <summary>
        /// CallerMemberName fills in functionName with the calling member's name at compile time.
        /// Passing a name explicitly overrides it.
        /// </summary>
        public static IFunctionLogger LogFunction(this ILogger logger, string className, [CallerMemberName] string functionName = null)
        {
            return logger.LogFunction(className, functionName);
        }

        public static IFunctionLogger<T> LogFunction<T>(this ILogger logger, string className, [CallerMemberName] string functionName = null)
        {
            return logger.LogFunction<T>(className, functionName);
        }

        public static IFunctionLogger LogFunction(this ILogger logger, string className, MethodNamePropertyInfo parameters, [CallerMemberName] string functionName = null)
        {
            // parameters is dereferenced here, so it must not be null. Each of its expressions is
            // logged as "name = value".
            return logger.LogFunction(className, functionName, parameters.Parameters);
        }

        public static IFunctionLogger<T> LogFunction<T>(this ILogger logger, string className, MethodNamePropertyInfo parameters, [CallerMemberName] string functionName = null)
        {
            return logger.LogFunction<T>(className, functionName, parameters.Parameters);
        }
    }

    /// <summary>
    /// The parameters a LogFunction call logs, as "name = value".
    /// </summary>
    public sealed class MethodNamePropertyInfo
    {
        /// <summary>
        /// Instances come only from Create, whose params array lets a caller list the expressions
        /// inline.
        /// </summary>
        private MethodNamePropertyInfo(Expression<Func<object>>[] parameters)
        {
            Parameters = parameters;
        }

        public Expression<Func<object>>[] Parameters { get; private set; }

        public static MethodNamePropertyInfo Create(params Expression<Func<object>>[] parameters)
        {
            return new MethodNamePropertyInfo(parameters);
        }
    }
}
