using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// Builds the text of a DSN file: an [ODBC] section with one KEYWORD=value line for each value
    /// set, in the order the values were first set.
    /// </summary>
    public abstract class DsnBuilder
    {
        private readonly Dictionary<string, object> _currentValues = new Dictionary<string, object>();

        protected IDictionary<string, object> CurrentValues
        {
            get { return _currentValues; }
        }

        protected string GetString(string keyword)
        {
            object value;
            return _currentValues.TryGetValue(keyword, out value) ? (string)value : null;
        }

        protected bool GetBool(string keyword)
        {
            object value;
            return _currentValues.TryGetValue(keyword, out value) && (bool)value;
        }

        protected int GetInt(string keyword)
        {
            object value;
            return _currentValues.TryGetValue(keyword, out value) ? (int)value : 0;
        }

        /// <summary>
        /// Whether the keyword belongs in this kind of DSN.
        /// </summary>
        protected abstract bool IsKeywordValid(string keyword);

        /// <summary>
        /// Throws when a value is held under a keyword that is not valid; derived builders check
        /// their required settings first.
        /// </summary>
        protected virtual void HasRequiredDsnSettings()
        {
            foreach (var keyword in _currentValues.Keys)
            {
                if (!IsKeywordValid(keyword))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not a valid DSN keyword.", keyword));
                }
            }
        }

        protected void RequiredSetting(string keyword, string displayName)
        {
            object value;
            if (!_currentValues.TryGetValue(keyword, out value) || value == null || value as string == string.Empty)
            {
                throw new InvalidOperationException(ExceptionStrings.StringIsNullOrEmpty(displayName));
            }
        }

        protected virtual string ConvertToString(string keyword, object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            HasRequiredDsnSettings();

            var text = new StringBuilder("[ODBC]\r\n");
            foreach (var pair in _currentValues)
            {
                if (pair.Value != null)
                {
                    text.Append(pair.Key).Append('=').Append(ConvertToString(pair.Key, pair.Value)).Append("\r\n");
                }
            }
            return text.ToString();
        }
    }
}
