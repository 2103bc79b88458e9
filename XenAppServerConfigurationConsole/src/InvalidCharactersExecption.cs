using System;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    /// Indicates bad string that includes invalid characters.
    /// </summary>
    [Serializable]
    public class InvalidCharactersExecption : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCharactersExecption"/> class.
        /// </summary>
        public InvalidCharactersExecption()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCharactersExecption"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="invalidCharacters">The parameter value.</param>
        public InvalidCharactersExecption(string paramName, string invalidCharacters) : this(paramName, invalidCharacters, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCharactersExecption"/> class.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="invalidCharacters">The parameter value.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public InvalidCharactersExecption(string paramName, string invalidCharacters, Exception inner) : base(Strings.InvalidCharacters(paramName, invalidCharacters), inner)
        {
            // The message was already built by Strings.InvalidCharacters from these same two
            // arguments, so these properties always match the text shown to the user. The private
            // setters mean this constructor is the only place that assigns them. The parameterless
            // constructor leaves both null, so readers should allow for null. The two-argument
            // overload passes a null inner exception.
            this.ParamName = paramName;
            this.InvalidCharacters = invalidCharacters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCharactersExecption"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected InvalidCharactersExecption(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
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
        /// Gets the invalid characters.
        /// </summary>
        /// <value>
        /// The invalid characters.
        /// </value>
        public string InvalidCharacters { get; private set; }
    }
}
