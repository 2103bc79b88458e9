/*
 * An exception holding only a message and an optional inner exception, plus a protected
 * constructor for deserialization; it is not sealed, so subclasses can extend it.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions
{
    [Serializable]
    public class TestConnectionException : Exception
    {
        public TestConnectionException()
        { }

        public TestConnectionException(string message)
            : base(message)
        { }

        public TestConnectionException(string message, Exception inner)
            : base(message, inner)
        { }

        protected TestConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
