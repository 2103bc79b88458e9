/*
 * Reads and writes the setting's int "Value" property through TypeDescriptor and builds display
 * text from the setting type's string table. Label and Units come from that table, with fallbacks,
 * and FormattedValue joins them with the number. The static helpers let the edit control reject
 * keystrokes and pastes that are not integers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Obrotro.GroupPolicy.Schema.Resources;
using System.Windows;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Edits an int "Value" property on the setting.
    /// </summary>
    public class SimpleNumericViewModel : INotifyPropertyChanged
    {
        #region Private Members
        /// <summary>
        /// Name of the property on the setting; it is also the key for the label in the string
        /// table and the name raised on change.
        /// </summary>
        private const string Property = "Value";
        private object _settingObject;
        private IDictionary<Type, System.Collections.IDictionary> _stringTables;
        #endregion

        #region Constructors
        public SimpleNumericViewModel(object setting, IDictionary<Type, System.Collections.IDictionary> stringTables)
        {
            this._settingObject = setting;
            this._stringTables = stringTables;
        }
        #endregion

        #region Bindable properties
        public int Value
        {
            get
            {
                // Unboxing with (int) needs the property's value to be exactly an int.
                return (int)TypeDescriptor.GetProperties(this._settingObject)[Property].GetValue(_settingObject);
            }
            set
            {
                TypeDescriptor.GetProperties(this._settingObject)[Property].SetValue(_settingObject, value);
                // Only "Value" is raised here.
                OnPropertyChanged(Property);
            }
        }

        public string Label
        {
            get
            {
                if (this._stringTables[this._settingObject.GetType()].Contains(Property))
                {
                    return this._stringTables[this._settingObject.GetType()][Property].ToString();
                }
                else
                {
                    return Strings.FormattedValue;
                }
            }
        }

        /// <summary>
        /// Taken from the "Units" entry of the setting type's table; empty when that entry is
        /// missing.
        /// </summary>
        public string Units
        {
            get
            {
                if (this._stringTables[this._settingObject.GetType()].Contains("Units"))
                {
                    return this._stringTables[this._settingObject.GetType()]["Units"].ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// For example, label "Timeout", value 30 and units "seconds" give "Timeout 30 seconds";
        /// with no units the text ends in a space.
        /// </summary>
        public string FormattedValue
        {
            get 
            { 
                return this.Label + " " + this.Value.ToString(CultureInfo.CurrentCulture) + " " + this.Units;
            }
        }

        #endregion

        #region External helper methods
        /// <summary>
        /// Each chunk of typed text is checked on its own. "-" passes only at caret 0, a digit such
        /// as "5" parses and passes, and "a" or a "-" typed later fails, so Handled blocks it.
        /// Empty text is let through.
        /// </summary>
        public static void PreviewTextInput(int caretIndex, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Text))
            {
                if (e.Text == "-" && caretIndex == 0)
                {
                    // This is a valid start to a value
                    return;
                }
                else if (!IsTextValid(e.Text))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Parses with the current culture. Surrounding whitespace and a leading sign are accepted,
        /// while text too large for an int, such as "2147483648", raises OverflowException and
        /// counts as invalid.
        /// </summary>
        public static bool IsTextValid(string text)
        {
            bool isValid = true;

            try
            {
                Convert.ToInt32(text, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                isValid = false;
            }
            catch (OverflowException)
            {
                isValid = false;
            }

            return isValid;
        }
        #endregion

        #region INotifyPropertyChanged
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
