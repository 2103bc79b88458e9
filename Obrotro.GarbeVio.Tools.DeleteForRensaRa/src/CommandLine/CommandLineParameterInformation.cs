using System;
using System.Reflection;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine
{
    /// <summary>
    /// One marked property: its switch names and the value parsed for it, written by Apply.
    /// </summary>
    internal sealed class CommandLineParameterInformation
    {
        private object _value;

        public CommandLineParameterInformation(PropertyInfo propertyInfo, CommandLineParameterAttribute attribute)
        {
            PropertyInfo = propertyInfo;
            Attribute = attribute;
        }

        public PropertyInfo PropertyInfo { get; private set; }

        public CommandLineParameterAttribute Attribute { get; private set; }

        public string Name
        {
            get { return string.IsNullOrEmpty(Attribute.Name) ? PropertyInfo.Name : Attribute.Name; }
        }

        public string ShortName
        {
            get { return Attribute.ShortName; }
        }

        public bool IsShortNameValid
        {
            get { return !string.IsNullOrEmpty(ShortName); }
        }

        /// <summary>
        /// Parses the text for the property's type. False when the text does not fit the type or
        /// the switch was already given.
        /// </summary>
        public bool SetValue(string valueString)
        {
            if (_value != null)
            {
                return false;
            }

            var type = PropertyInfo.PropertyType;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                _value = valueString;
            }
            else if (type == typeof(bool))
            {
                // A bare flag such as "/Pause" carries no value and means true.
                bool value;
                if (valueString.Length == 0)
                {
                    _value = true;
                }
                else if (bool.TryParse(valueString, out value))
                {
                    _value = value;
                }
            }
            else if (type == typeof(int))
            {
                int value;
                if (int.TryParse(valueString, out value))
                {
                    _value = value;
                }
            }

            return _value != null;
        }

        /// <summary>
        /// Writes the parsed value; a switch that was not given leaves the property as it is.
        /// </summary>
        public void Apply(object destination)
        {
            if (_value != null)
            {
                PropertyInfo.SetValue(destination, _value, null);
            }
        }

        public override string ToString()
        {
            return string.Format("Name = {0}, ShortName = {1}, PropertyName = {2}",
                Name, IsShortNameValid ? ShortName : "none", PropertyInfo.Name);
        }
    }
}
