using System;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine
{
    /// <summary>
    /// Marks a property that the CommandLineParser fills from a "/Name:value" switch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandLineParameterAttribute : Attribute
    {
        public CommandLineParameterAttribute()
        {
            IsNameRequired = true;
        }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public bool IsNameRequired { get; set; }
    }
}
