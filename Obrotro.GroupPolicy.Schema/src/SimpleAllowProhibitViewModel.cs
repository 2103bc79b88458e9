/*
 * Adapts a policy setting object whose integer State property holds 1 for allowed and 2 for
 * prohibited into bindable flags and display text for the allow/prohibit controls. State is read
 * and written through TypeDescriptor by name on every access, while the string table is fixed once
 * in the constructor. The UI_EnabledDisabled metadata key switches all wording to
 * enabled/disabled, and entries in the setting's string table override the generic resource text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obrotro.GroupPolicy.Schema {
	public class SimpleAllowProhibitViewModel : INotifyPropertyChanged {

        /// <summary>
        /// Only whether this metadata key is present matters; its value is never read.
        /// </summary>
        private const string UseEnabledDisabledString = "UI_EnabledDisabled";
        private const string AllowedDescriptionString = "AllowedDescription";
        private const string ProhibitedDescriptionString = "ProhibitedDescription";
        private const string ValueString = "Value";

        		/// <summary>
        		/// The setting's runtime type must be a key in stringTables, or construction
        		/// throws.
        		/// </summary>
        		public SimpleAllowProhibitViewModel(object setting, IDictionary<string, string> metadata, IDictionary<Type, IDictionary> stringTables) {
            SettingObject = setting;
            Metadata = metadata;
            LocalizedStrings = stringTables[SettingObject.GetType()];
			}

		public bool ValueAllowed  {
			// Any State other than 1 or 2 makes both this and ValueProhibited false.
			get { return ((int)TypeDescriptor.GetProperties(SettingObject)["State"].GetValue(SettingObject) == 1); ; }
			// Both notifications are raised so paired radio buttons stay in step: setting false
			// writes 2, which makes ValueProhibited true.
			set { TypeDescriptor.GetProperties(SettingObject)["State"].SetValue(SettingObject, value ? 1 : 2); OnPropertyChanged("ValueAllowed"); OnPropertyChanged("ValueProhibited"); }
			}

			public bool ValueProhibited  {
			get { return ((int)TypeDescriptor.GetProperties(SettingObject)["State"].GetValue(SettingObject) == 2); }
			set { TypeDescriptor.GetProperties(SettingObject)["State"].SetValue(SettingObject, value ? 2 : 1); OnPropertyChanged("ValueProhibited"); OnPropertyChanged("ValueAllowed"); }
			}

        public string Label {
            get { return (LocalizedStrings.Contains(ValueString)) ? LocalizedStrings[ValueString].ToString() : Resources.Strings.FormattedValue; }
        }

        public string FormattedValue {
            get {
                string resultString = null;

                if (ValueAllowed) {
                    resultString = (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.Enabled : Resources.Strings.Allowed;
                }
                else {
                    resultString = (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.Disabled : Resources.Strings.Prohibited;
                }

                // Example: with table entry Value = Camera, State 1 and no UI_EnabledDisabled key,
                // the default resource texts give "Camera Allowed".
                return Label + " " + resultString;
            }
        }

        public string AllowedLabel {
            get { return (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.EnabledLabel : Resources.Strings.AllowedLabel; }
        }

        public string ProhibitedLabel {
            get { return (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.DisabledLabel : Resources.Strings.ProhibitedLabel; }
        }

        public string AllowedDescription {
            // Lookup order is the type's own AllowedDescription entry, then the generic enabled
            // text if the metadata key exists, else the generic allowed text.
            get { return (LocalizedStrings.Contains(AllowedDescriptionString)) ? LocalizedStrings[AllowedDescriptionString].ToString() : (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.GenericEnabledDescription : Resources.Strings.GenericAllowedDescription; }
			}

        public string ProhibitedDescription {
            get { return (LocalizedStrings.Contains(ProhibitedDescriptionString)) ? LocalizedStrings[ProhibitedDescriptionString].ToString() : (Metadata.Keys.Contains(UseEnabledDisabledString)) ? Resources.Strings.GenericDisabledDescription : Resources.Strings.GenericProhibitedDescription; }
			}

		public event PropertyChangedEventHandler PropertyChanged;  
		private object SettingObject  { get; set; }
        private IDictionary<string, string> Metadata  { get; set; }

        private System.Collections.IDictionary LocalizedStrings  { get; set; }

    protected void OnPropertyChanged(string property) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
