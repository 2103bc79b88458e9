using System;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    /// Indicates that required parameter is missing.
    /// </summary>
    [Serializable]
    public class RequiredParamMissingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredParamMissingException"/> class.
        /// </summary>
        public RequiredParamMissingException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredParamMissingException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        public RequiredParamMissingException(string paramName) : this(paramName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredParamMissingException"/> class.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public RequiredParamMissingException(string paramName, Exception inner) : base(Strings.RequiredParamMissingException(paramName), inner)
        {
            // The message comes from Strings.RequiredParamMissingException using the same name, so
            // this property matches the reported text. The single-argument overload chains here
            // with a null inner exception. The private setter means no other code can assign this
            // value. The parameterless constructor leaves it null, so code that reads ParamName
            // should handle null.
            this.ParamName = paramName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredParamMissingException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected RequiredParamMissingException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the name of the parameter that is missing.
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParamName { get; private set; }
    }
}
