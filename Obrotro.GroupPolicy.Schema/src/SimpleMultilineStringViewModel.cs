/*
 * Presents the setting's "Values" string collection as one block of text with one value per line.
 * The constructor fills the text from Values. Every assignment to Text splits it again and
 * replaces the contents of Values.
 */
using System;
using System.ComponentModel;
using System.Text;
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Collections.Generic;
using Obrotro.GroupPolicy.Schema.Resources;

namespace Obrotro.GroupPolicy.Schema
{
    public class SimpleMultilineStringViewModel : INotifyPropertyChanged
    {
        private const string _Property = "Values";
        private object _settingObject;
        private IDictionary<Type, System.Collections.IDictionary> _stringTables;
        /// <summary>
        /// Starts empty so that Text is never null before UpdateText fills it in the constructor.
        /// </summary>
        private string _text = string.Empty;

        public SimpleMultilineStringViewModel(object setting, IDictionary<Type, System.Collections.IDictionary> stringTables)
        {
            this._settingObject = setting;
            this._stringTables = stringTables;
            UpdateText();
        }

        public string Text
        {
            get
            {
                return this._text;
            }
            // Values is rewritten before the change is raised, and this happens on every
            // assignment, even when the text is unchanged.
            set
            {
                this._text = value;
                UpdateValues();
                this.OnPropertyChanged("Text");
            }
        }

        public string Label
        {
            get
            {
                if (this._stringTables[this._settingObject.GetType()].Contains("Value"))
                {
                    return this._stringTables[this._settingObject.GetType()]["Value"].ToString();
                }
                else
                {
                    return Strings.MultistringLabel;
                }
            }
        }

        private TransactionalCollection<string> Values
        {
            get
            {
                return (TransactionalCollection<string>)TypeDescriptor.GetProperties(this._settingObject)[_Property].GetValue(_settingObject);
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// AppendLine puts a line break after every value, including the last, so ["a","b"] becomes
        /// "a", break, "b", break. The field is assigned directly because the Text setter would
        /// write Values back again.
        /// </summary>
        private void UpdateText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in Values)
            {
                sb.AppendLine(s);
            }

            this._text = sb.ToString();
        }

        /// <summary>
        /// Splitting on both CR and LF, with empty entries removed, drops blank lines, so
        /// "a\r\n\r\nb" yields ["a","b"]; lines holding only spaces are kept. Values is cleared
        /// before the new entries are added.
        /// </summary>
        private void UpdateValues()
        {
            char[] delims = new char[] { '\r', '\n' };
            string[] separatedValues = this.Text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
            this.Values.Clear();
            foreach (string s in separatedValues)
            {
                this.Values.Add(s);
            }
        }
    }
}
