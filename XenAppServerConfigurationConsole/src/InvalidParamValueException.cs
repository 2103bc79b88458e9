using System;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    /// Indicates invalid parameter usage scenario.
    /// </summary>
    [Serializable]
    public class InvalidParamValueException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamValueException"/> class.
        /// </summary>
        public InvalidParamValueException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamValueException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="paramValue">The parameter value.</param>
        public InvalidParamValueException(string paramName, string paramValue) : this(paramName, paramValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamValueException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="paramValue">The parameter value.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public InvalidParamValueException(string paramName, string paramValue, Exception inner) : base(Strings.InvalidParamValueException(paramName, paramValue), inner)
        {
            // Strings.InvalidParamValueException already used both arguments to build the message,
            // so these properties and the message describe the same value. The private setters
            // mean these values cannot change after construction. The parameterless constructor
            // leaves both null. The two-argument overload passes a null inner exception, so
            // InnerException is null in that case.
            this.ParamName = paramName;
            this.ParamValue = paramValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidParamValueException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected InvalidParamValueException(System.Runtime.Serialization.SerializationInfo info,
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

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <value>
        /// The parameter value.
        /// </value>
        public string ParamValue { get; private set; }
    }
}
