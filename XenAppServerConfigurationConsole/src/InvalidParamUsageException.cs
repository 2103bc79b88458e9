using System;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    ///  Indicates the use of parameters attributes is wrong.
    /// </summary>
    [Serializable]
    public class InvalidParamUsageException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamUsageException"/> class.
        /// </summary>
        public InvalidParamUsageException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamUsageException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">The message that describes the error.</param>
        public InvalidParamUsageException(string paramName, string message) : this(paramName, message, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamUsageException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public InvalidParamUsageException(string paramName, string message, Exception inner) : base(message, inner)
        {
            // Unlike the other parameter exceptions, the message here is the caller's text, passed
            // through unchanged and not built from Strings. The parameter name is kept only in
            // this property and is not added to the message. Callers that want the name to appear
            // in the output must include it in the message themselves. This property is assigned
            // only here; the parameterless constructor leaves it null.
            this.ParamName = paramName;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamUsageException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected InvalidParamUsageException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParamName { get; private set; }
    }
}
