/*
 * Reads and writes the setting's string "Value" property through TypeDescriptor and gets its label
 * from the string table for the setting's type, falling back to a default resource. FormattedValue
 * joins the label and the value into one line of display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obrotro.GroupPolicy.Schema.Resources;
using System.Windows;

namespace Obrotro.GroupPolicy.Schema
{
    public class SimpleStringViewModel : INotifyPropertyChanged
    {
        #region Private Members
        private const string Property = "Value";
        private object _settingObject;
        private IDictionary<Type, System.Collections.IDictionary> _stringTables;
        #endregion

        #region Constructors
        public SimpleStringViewModel(object setting, IDictionary<Type, System.Collections.IDictionary> stringTables)
        {
            this._settingObject = setting;
            this._stringTables = stringTables;
        }
        #endregion

        #region Bindable properties
        public string Value
        {
            get
            {
                // A null value passes the cast and is returned as null.
                return (string)TypeDescriptor.GetProperties(this._settingObject)[Property].GetValue(_settingObject);
            }
            set
            {
                TypeDescriptor.GetProperties(this._settingObject)[Property].SetValue(_settingObject, value);
                // Only "Value" is raised, even though FormattedValue depends on it too.
                OnPropertyChanged(Property);
            }
        }

        public string Label
        {
            get
            {
                // The key used is "Value", the same name as the edited property.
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

        public string FormattedValue
        {
            get
            {
                // For example, label "Path" and value "C:\temp" give "Path C:\temp"; a null value
                // leaves just the label and a trailing space.
                return this.Label + " " + this.Value;
            }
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
