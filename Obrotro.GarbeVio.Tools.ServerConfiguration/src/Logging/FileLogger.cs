/*
 * Writes log output to a text file in UTF-16 (Encoding.Unicode), replacing any existing file of
 * that name. Each BaseLogger core hook picks an inherited format string and hands it to Write.
 * Write puts the current indentation before the text and, for most entries, a time stamp before
 * that, then flushes the line. Begin-function entries raise the indentation by TabSize after
 * writing, and end-function entries lower it before writing, so nested calls appear indented
 * between their begin and end lines. Dispose flushes and closes the writer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Text;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Logging
{
    public sealed class FileLogger : BaseLogger, IDisposable
    {
        private bool _disposed;
        private readonly StreamWriter _writer;
        /// <summary>
        /// Current indentation in spaces, changed only by IncTabStop and never below zero.
        /// </summary>
        private int _padding;

        public FileLogger(string filename)
        {
            // Passing false for append means an existing file is overwritten rather than extended.
            this._writer = new StreamWriter(filename, false, Encoding.Unicode);

            // Default indentation step, so each nested begin-function shifts later lines three
            // spaces right.
            this.TabSize = 3;
        }

        public int TabSize
        {
            get;
            set;
        }

        protected override void WriteLineCore(string message)
        {
            Write(false, "{0}", message);
        }

        protected override void LogInfoCore(string message)
        {
            Write(true, InfoMessageFormat, message);
        }

        protected override void LogWarningCore(string message)
        {
            Write(true, WarningMessageFormat, message);
        }

        protected override void LogErrorCore(string message)
        {
            Write(true, ErrorMessageFormat, message);
        }

        protected override void LogExceptionCore(string message)
        {
            // Blank lines with no time stamp set the exception entry apart from surrounding
            // output.
            Write(false, "");
            Write(true, ExceptionMessageFormat, message);
            Write(false, "");
        }
        protected override void LogBeginFunctionCore(string className, string functionName)
        {
            Write(true, BeginFunctionMessageFormat, className, functionName, String.Empty);
            // Indenting after the begin line makes everything logged inside the function appear
            // nested under it.
            this.IncTabStop(true);
        }

        protected override void LogBeginFunctionCore(string className, string functionName, string message)
        {
            Write(true, BeginFunctionMessageFormat, className, functionName, message);
            this.IncTabStop(true);
        }

        protected override void LogBeginFunctionCore(string className, string functionName, params object[] funcParams)
        {
            Write(true, BeginFunctionMessageFormat, className, functionName, DefaultParamFormat(funcParams));
            this.IncTabStop(true);
        }

        protected override void LogBeginFunctionCore(string className, string functionName, params Expression<Func<object>>[] funcParams)
        {
            Write(true, BeginFunctionMessageFormat, className, functionName, DefaultParamFormat(funcParams));
            this.IncTabStop(true);
        }

        protected override void LogEndFunctionCore(string className, string functionName)
        {
            // Unindenting before writing lines the end entry up with its matching begin entry.
            this.IncTabStop(false);
            Write(true, EndFunctionNoReturnMessageFormat, className, functionName);
        }


        protected override void LogEndFunctionCore(string className, string functionName, string message)
        {
            this.IncTabStop(false);
            Write(true, EndFunctionMessageFormat, className, functionName, message);
        }

        protected override void LogEndFunctionCore(string className, string functionName, object returnValue)
        {
            this.IncTabStop(false);

            if (returnValue is string)
            {
                // Quoting makes a string return value distinguishable from other values, e.g. the
                // string 5 is logged as "5" while the number 5 is logged as 5.
                returnValue = '"' + (string)returnValue + '"';
            }

            Write(true, EndFunctionMessageFormat, className, functionName, returnValue);
        }

        private void Write(bool logTime, string format, params object[] args)
        {
            //Padding around string 
            var line = string.Empty.PadLeft(this._padding) + String.Format(CultureInfo.InvariantCulture, format, args);
            // The time stamp is written before the line, so indentation appears after the time
            // rather than before it.
            if (this._writer.BaseStream.CanWrite)
            {
                if (logTime)
                {
                    // Local time with hundredths of a second, e.g. 14:03:07.25, followed by one
                    // space.
                    _writer.Write(DateTime.Now.ToString("HH:mm:ss.ff") + ' ');
                }
                this._writer.WriteLine(line);
                // Flushing on every line keeps the file current even if the logger is never
                // disposed.
                this._writer.Flush();
            }
        }

        private void IncTabStop(bool increment)
        {
            //We always want zero or positive tab size
            this._padding = Math.Max(0, this._padding + (increment ? 1 : -1) * this.TabSize);
        }

        ~FileLogger()
        {
            // The finalizer passes false, so it only marks the object disposed and leaves the
            // writer alone.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here without closing the writer again.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                this._writer.Flush();
                this._writer.Close();
            }

            _disposed = true;
        }
    }


}
