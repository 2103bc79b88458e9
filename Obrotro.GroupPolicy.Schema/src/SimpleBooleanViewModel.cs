/*
 * Exposes a setting object's integer State property as a bindable IsEnabled flag, with 1 meaning
 * enabled and 2 disabled, plus label and summary text drawn from per-type string tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obrotro.GroupPolicy.Schema {
	public class SimpleBooleanViewModel : INotifyPropertyChanged {

		public SimpleBooleanViewModel(object setting, IDictionary<Type, System.Collections.IDictionary> stringTables) {
			SettingObject = setting;
			StringTables = stringTables;
		}

		public bool IsEnabled  {
			get { return ((int)TypeDescriptor.GetProperties(SettingObject)["State"].GetValue(SettingObject) == 1); }
			set { TypeDescriptor.GetProperties(SettingObject)["State"].SetValue(SettingObject, value ? 1 : 2); OnPropertyChanged("IsEnabled"); }
			}

		/// <summary>
		/// Get the label for the setting that can be displayed to the user.
		/// </summary>
		/// <remarks>
		/// User localized string if availabled.
		/// </remarks>
		public string Label {
			// The table is found by the setting's runtime type on every read, so that type must be
			// present; a missing Value entry falls back to the generic resource text.
			get { return (StringTables[SettingObject.GetType()].Contains("Value")) ? StringTables[SettingObject.GetType()]["Value"].ToString() : Resources.Strings.FormattedValue; }
		}

		public string FormattedValue {
			// Any State other than 1 counts as disabled here.
			get { return Label + " " + (IsEnabled ? Resources.Strings.Enabled : Resources.Strings.Disabled); }
			}

		private object SettingObject { get; set; }
		private IDictionary<Type, System.Collections.IDictionary> StringTables { get; set; }

		private void OnPropertyChanged(String name) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(name));
				}
			}

		public event PropertyChangedEventHandler PropertyChanged;
		}
	}
