using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Threading;

using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;

using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logger
{
    /// <summary>
    /// The class to support logging in GUI window.
    /// </summary>
    internal sealed class GuiLogger : BaseLogger
    {
        /// <summary>
        /// The dispatcher performed on.
        /// </summary>
        readonly Dispatcher _dispatcher;

        /// <summary>
        /// Initializes a new instance of the GuiLogger class.
        /// </summary>
        [InjectionConstructor]
        public GuiLogger()
            : this(NullLogger.Instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GuiLogger class.
        /// </summary>
        /// <param name="nextLogger">
        /// The next logger.
        /// </param>
        public GuiLogger(ILogger nextLogger)
            : base(nextLogger)
        {
            // The dispatcher of the constructing thread is captured once, so the logger must be
            // created on the UI thread; messages from every other thread are marshalled back to
            // this one.
            _dispatcher = Dispatcher.CurrentDispatcher;
            // An ObservableCollection notifies bound lists of each addition, which is why it may
            // only be changed on the dispatcher thread that owns the bindings.
            Messages = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets the recorded log messages.
        /// </summary>
        public IList<string> Messages { get; private set; }

        /// <summary>
        /// Implements the behavior of writing a line.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void WriteLineCore(string message)
        {
            // Plain lines are stored unchanged, with no level format applied.
            Add(message);
        }

        /// <summary>
        /// Implements the behavior of logging information.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogInfoCore(string message)
        {
            Add(Format(InfoMessageFormat, message));
        }

        /// <summary>
        /// Implements the behavior of logging warning.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogWarningCore(string message)
        {
            Add(Format(WarningMessageFormat, message));
        }

        /// <summary>
        /// Implements the behavior of logging error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogErrorCore(string message)
        {
            Add(Format(ErrorMessageFormat, message));
        }

        /// <summary>
        /// Implements the behavior of logging exception.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogExceptionCore(string message)
        {
            Add(Format(ExceptionMessageFormat, message));
        }

        /// <summary>
        /// Implements the behavior of logging begin to execute a function.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        protected override void LogBeginFunctionCore(string className, string functionName)
        {
            // With no message given, an empty string fills the third format slot, so the same
            // format serves every begin overload.
            Add(Format(BeginFunctionMessageFormat, className, functionName, string.Empty));
        }

        /// <summary>
        /// Implements the behavior of logging begin to execute a function.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogBeginFunctionCore(string className, string functionName, string message)
        {
            Add(Format(BeginFunctionMessageFormat, className, functionName, message));
        }

        /// <summary>
        /// Implements the behavior of logging begin to execute a function.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        /// <param name="funcParams">
        /// Parameters required when the function is executed.
        /// </param>
        protected override void LogBeginFunctionCore(string className, string functionName, params object[] funcParams)
        {
            // The parameter values are rendered by the base class helper into one string before
            // they are formatted.
            Add(Format(BeginFunctionMessageFormat, className, functionName, DefaultParamFormat(funcParams)));
        }

        /// <summary>
        /// Implements the behavior of logging begin to execute a function.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        /// <param name="funcParams">
        /// Parameters wrapped in expressions required when the function is executed.
        /// </param>
        protected override void LogBeginFunctionCore(string className, string functionName, params Expression<Func<object>>[] funcParams)
        {
            // Expression-wrapped parameters go through the expression overload of the helper
            // rather than the object one.
            Add(Format(BeginFunctionMessageFormat, className, functionName, DefaultParamFormat(funcParams)));
        }

        /// <summary>
        /// Implements the behavior of logging function termination.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        protected override void LogEndFunctionCore(string className, string functionName)
        {
            // The no-return format is used here, while the overloads with a message or return
            // value use the regular end format.
            Add(Format(EndFunctionNoReturnMessageFormat, className, functionName, string.Empty));
        }

        /// <summary>
        /// Implements the behavior of logging function termination.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        protected override void LogEndFunctionCore(string className, string functionName, string message)
        {
            Add(Format(EndFunctionMessageFormat, className, functionName, message));
        }

        /// <summary>
        /// Implements the behavior of logging function termination.
        /// </summary>
        /// <param name="className">
        /// The class which the function belongs to.
        /// </param>
        /// <param name="functionName">
        /// The function to be executed.
        /// </param>
        /// <param name="returnValue">
        /// The return value of the function.
        /// </param>
        protected override void LogEndFunctionCore(string className, string functionName, object returnValue)
        {
            // The return value is passed unconverted and is turned into text by Format.
            Add(Format(EndFunctionMessageFormat, className, functionName, returnValue));
        }

        /// <summary>
        /// All log overloads funnel through here, so this is the single point where the thread
        /// check happens and where ordering between messages is decided.
        /// </summary>
        private void Add(string message)
        {
            // We must ensure whenever we may update GUI if we are not on UI thread.
            // Otherwise belongs thread will be thrown exception.
            if (_dispatcher != Dispatcher.CurrentDispatcher)
            {
                // Invoke is synchronous, so the logging thread waits until the UI thread has
                // appended the message. Messages therefore appear in the order the calls returned.
                // The re-entered call runs on the captured dispatcher and passes the check above.
                _dispatcher.Invoke(new Action<string>(Add), message);
                return;
            }

            // This is reached only on the thread that created the logger.
            Messages.Add(message);
        }
    }
}
