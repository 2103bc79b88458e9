/*
 * Wraps a setting object whose Value property holds an enum, reading and writing it through
 * TypeDescriptor and turning it into display text through string tables keyed by type. One table,
 * keyed by the setting's type, supplies the label. Another, keyed by the enum's type, maps each
 * enum value to its localized name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Takes any enum as element's value and provides display strings and descriptions for the selected value from string
    /// localization resources
    /// </summary>
    public class SimpleEnumerationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// One name serves as the reflected property, the label key in the setting's table and the
        /// change-notification name.
        /// </summary>
        private const string Property = "Value";
        private object _settingObject;
        private IDictionary<Type, IDictionary> _stringTables;

        public SimpleEnumerationViewModel(object setting,
            IDictionary<Type, IDictionary> stringTables)
        {
            _settingObject = setting;
            _stringTables = stringTables;
        }

        public Enum Value
        {
            get
            {
                return
                    (Enum)
                        TypeDescriptor.GetProperties(_settingObject)[Property].GetValue(_settingObject);
            }

            set
            {
                TypeDescriptor.GetProperties(_settingObject)[Property].SetValue(_settingObject, value);
                OnPropertyChanged(Property);
            }
        }

        public string Label
        {
            get
            {
                return (_stringTables[_settingObject.GetType()].Contains(Property)) ?
                _stringTables[_settingObject.GetType()][Property].ToString() :
                Resources.Strings.FormattedValue;
            }
        }

        public string FormattedValue
        {
            get
            {
                // The enum's table is indexed by the boxed enum value itself, so that table's keys
                // must be the enum values rather than their names.
                return Label + " " + _stringTables[Value.GetType()][Value].ToString();
            }

        }

        public IDictionary LocalizedNames
        {
            get
            {
                // Returns the whole value-to-name table for the enum type of the current value.
                return _stringTables[Value.GetType()];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
