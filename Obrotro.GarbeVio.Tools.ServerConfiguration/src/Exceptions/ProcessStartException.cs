/*
 * An exception with the standard constructor set, carrying only a message and an optional inner
 * exception; the protected constructor rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions
{
    [Serializable]
    public class ProcessStartException : Exception
    {
        public ProcessStartException()
        { }

        public ProcessStartException(string message)
            : base(message)
        { }

        public ProcessStartException(string message, Exception inner)
            : base(message, inner)
        { }

        protected ProcessStartException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
