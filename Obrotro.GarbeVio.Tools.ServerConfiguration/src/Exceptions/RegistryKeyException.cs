/*
 * An exception that records the registry subkey involved, next to the usual message and inner
 * exception; the shorter constructors chain into the three-argument one and fill in defaults.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions
{
    [Serializable]
    public sealed class RegistryKeyException : Exception
    {
        /// <summary>
        /// RegSubKey stays null here.
        /// </summary>
        public RegistryKeyException()
        { }

        /// <summary>
        /// The message comes from ExceptionStrings.CannotFindRegistryKey, built from the same
        /// subkey name.
        /// </summary>
        public RegistryKeyException(string regSubKey) : this(regSubKey, ExceptionStrings.CannotFindRegistryKey(regSubKey))
        { }

        public RegistryKeyException(string regSubKey, string message) : this(regSubKey, message, null)
        { }

        public RegistryKeyException(string regSubKey, string message, Exception inner)
            : base(message, inner)
        {
            RegSubKey = regSubKey;
        }

        RegistryKeyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public string RegSubKey { get; private set; }
    }
}
