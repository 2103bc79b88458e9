/*
 * An exception that carries a ServerConfigurationErrorCode in Error, so callers can branch on the
 * code rather than the text; each shorter constructor chains into the three-argument one.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions
{
    public sealed class ServerConfigurationException : Exception
    {
        /// <summary>
        /// Error keeps the enum's zero value here.
        /// </summary>
        public ServerConfigurationException()
        { }

        /// <summary>
        /// Passes an empty message, so the code alone identifies the failure.
        /// </summary>
        public ServerConfigurationException(ServerConfigurationErrorCode errorCode)
            : this(errorCode, string.Empty)
        { }

        public ServerConfigurationException(ServerConfigurationErrorCode errorCode, string message)
            : this(errorCode, message, null)
        { }

        public ServerConfigurationException(ServerConfigurationErrorCode errorCode, string message, Exception inner)
            : base(message, inner)
        {
            Error = errorCode;
        }

        ServerConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public ServerConfigurationErrorCode Error { get; private set; }
    }
}
