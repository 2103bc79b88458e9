/*
 * Exposes the setting object's "Values" string collection, read through TypeDescriptor, to a WPF
 * list editor as StringItem wrappers, with commands to add, edit, delete and reorder entries. Each
 * structural change writes to Values first, then UpdateStringList rebuilds StringList from it, and
 * then SelectedItemIndex is set so the selection can be restored. The _inEditMode and _newItemMode
 * flags together make up IsEditMode, which disables the list commands until AcceptEditCommand or
 * CancelEditCommand clears them. Each StringItem holds its text, its position in Values and an
 * edit flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Obrotro.GroupPolicy.Schema.Resources;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.Windows.Input;

namespace Obrotro.GroupPolicy.Schema
{
    public class SimpleMultiStringViewModel : INotifyPropertyChanged
    {

        #region Private fields
        /// <summary>
        /// Name of the property read from the setting object; its value must be a
        /// TransactionalCollection&lt;string&gt;, or the cast in Values fails.
        /// </summary>
        private const string _Property = "Values";
        private object _settingObject;
        /// <summary>
        /// Holds the query built by UpdateStringList; the query is deferred, so each enumeration
        /// reads Values afresh and creates new StringItem objects.
        /// </summary>
        private IEnumerable<StringItem> _stringList;
        /// <summary>
        /// Maps a setting type to its table of display strings; Label indexes it with the setting's
        /// own type, so that type must be a key.
        /// </summary>
        private IDictionary<Type, System.Collections.IDictionary> _stringTables;
        private int _selectedItemIndex;
        private StringItem _selectedItem;
        /// <summary>
        /// Set while an existing item is edited; Accept and Cancel clear it.
        /// </summary>
        private bool _inEditMode;
        /// <summary>
        /// Set while a newly added placeholder item is edited, so cancelling can remove that item
        /// from Values.
        /// </summary>
        private bool _newItemMode;
        private RelayCommand _newListItemCommand;
        private RelayCommand _editListItemCommand;
        private RelayCommand _deleteListItemCommand;
        private RelayCommand _moveListItemUpCommand;
        private RelayCommand _moveListItemDownCommand;
        private RelayCommand _acceptEditCommand;
        private RelayCommand _cancelEditCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// StringList is built here, so the setting must already expose a readable Values
        /// collection.
        /// </summary>
        public SimpleMultiStringViewModel(object setting, IDictionary<Type, System.Collections.IDictionary> stringTables)
        {
            this._settingObject = setting;
            this._stringTables = stringTables;
            UpdateStringList();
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



        #region Bindable properties
        /// <summary>
        /// Uses the "Value" entry of the setting type's string table as the label, and falls back
        /// to the default resource when that entry is missing.
        /// </summary>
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
        
        /// <summary>
        /// Reads the collection again on every access, so changes go straight into the setting
        /// object's own collection.
        /// </summary>
        public TransactionalCollection<string> Values
        {
            get
            {
                return (TransactionalCollection<string>)TypeDescriptor.GetProperties(this._settingObject)[_Property].GetValue(_settingObject);
            }
        }

        public IEnumerable<StringItem> StringList
        {
            get
            {
                return this._stringList;
            }
            // StringListView is computed from StringList, so both names are raised whenever the
            // list is replaced.
            set
            {
                this._stringList = value;
                OnPropertyChanged("StringList");
                OnPropertyChanged("StringListView");
            }
        }

        /// <summary>
        /// Joins the items with ";" and adds no separator after the last one. For items a, b, c,
        /// count starts at 2: a separator is added after a (count 2) and after b (count 1), but not
        /// after c (count 0), giving the prefix plus " a;b;c". An empty list gives only the prefix
        /// and a space.
        /// </summary>
        public string StringListView
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                int count = this.StringList.Count() - 1;
                foreach (StringItem s in this.StringList)
                {
                    sb.Append(s.Item);
                    if (count > 0)
                    {
                        sb.Append(";");
                    }
                    count--;
                }

                return Strings.FormattedValue + " " + sb.ToString();
            }
        }

        /// <summary>
        /// Each command is created on first access and then cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand NewListItemCommand
        {
            get
            {
                if (this._newListItemCommand == null)
                {
                    this._newListItemCommand = new RelayCommand(this.ExecuteNewListItemCommand, this.CanExecuteNewListItemCommand);
                }

                return this._newListItemCommand;
            }
        }
        
        public ICommand EditListItemCommand
        {
            get
            {
                if (this._editListItemCommand == null)
                {
                    this._editListItemCommand = new RelayCommand(this.ExecuteEditListItemCommand, this.CanExecuteEditListItemCommand);
                }

                return this._editListItemCommand;
            }
        }
        
        public ICommand DeleteListItemCommand
        {
            get
            {
                if (this._deleteListItemCommand == null)
                {
                    this._deleteListItemCommand = new RelayCommand(this.ExecuteDeleteListItemCommand, this.CanExecuteDeleteListItemCommand);
                }

                return this._deleteListItemCommand;
            }
        }

        /// <summary>
        /// Accept and Cancel have no CanExecute test and are always enabled; the edit control calls
        /// them directly with the edited item.
        /// </summary>
        public ICommand AcceptEditCommand
        {
            get
            {
                if (this._acceptEditCommand == null)
                {
                    this._acceptEditCommand = new RelayCommand(this.ExecuteAcceptEditCommand);
                }

                return this._acceptEditCommand;
            }
        }

        public ICommand CancelEditCommand
        {
            get
            {
                if (this._cancelEditCommand == null)
                {
                    this._cancelEditCommand = new RelayCommand(this.ExecuteCancelEditCommand);
                }

                return this._cancelEditCommand;
            }
        }

        public ICommand MoveListItemUpCommand
        {
            get
            {
                if (this._moveListItemUpCommand == null)
                {
                    this._moveListItemUpCommand = new RelayCommand(this.ExecuteMoveListItemUpCommand, this.CanExecuteMoveListItemUpCommand);
                }

                return this._moveListItemUpCommand;
            }
        }

        public ICommand MoveListItemDownCommand
        {
            get
            {
                if (this._moveListItemDownCommand == null)
                {
                    this._moveListItemDownCommand = new RelayCommand(this.ExecuteMoveListItemDownCommand, this.CanExecuteMoveListItemDownCommand);
                }

                return this._moveListItemDownCommand;
            }
        }

        /// <summary>
        /// This only stores the value and raises the change. ExecuteNewListItemCommand reads
        /// SelectedItem right after setting it, which depends on whatever binds these two
        /// properties updating SelectedItem in response.
        /// </summary>
        public int SelectedItemIndex
        {
            get
            {
                return this._selectedItemIndex;
            }
            set
            {
                this._selectedItemIndex = value;
                OnPropertyChanged("SelectedItemIndex");
            }
        }

        public StringItem SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                this._selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// True while either an existing item or a new item is being edited; the new, edit, delete
        /// and move commands are disabled while it is true.
        /// </summary>
        public bool IsEditMode
        {
            get
            {
                return this._inEditMode || this._newItemMode;
            }
        }
        #endregion


        #region Commands
        #region NewListItemCommand
        private bool CanExecuteNewListItemCommand(object parameter)
        {
            return !this.IsEditMode;
        }

        /// <summary>
        /// For example, with two values, "" is added at index 2, the list is rebuilt, index 2 is
        /// selected and that item opens for editing. New-item mode means cancelling will remove the
        /// placeholder again.
        /// </summary>
        private void ExecuteNewListItemCommand(object parameter)
        {
            this.Values.Add(string.Empty);
            this.UpdateStringList();
            this.SelectedItemIndex = this.Values.Count - 1;
            this.SelectedItem.IsItemBeingEdited = true;
            this._newItemMode = true;
        }
        #endregion

        #region EditListItemCommand
        private bool CanExecuteEditListItemCommand(object parameter)
        {
            return !this.IsEditMode && this.SelectedItem != null;
        }

        /// <summary>
        /// The null check repeats CanExecute because Execute can be called without checking it
        /// first.
        /// </summary>
        private void ExecuteEditListItemCommand(object parameter)
        {
            if (this.SelectedItem != null)
            {
                this.SelectedItem.IsItemBeingEdited = true;
                this._inEditMode = true;
            }
        }
        #endregion

        #region DeleteListItemCommand
        private bool CanExecuteDeleteListItemCommand(object parameter)
        {
            return !this.IsEditMode && this.SelectedItem != null;
        }

        /// <summary>
        /// Asks for confirmation, with No as the default answer. After removal the same index is
        /// reselected if it still exists, otherwise the one before it: deleting index 2 of three
        /// items leaves two, so index 1 is selected; deleting the only item sets -1, which WPF
        /// selectors treat as no selection.
        /// </summary>
        private void ExecuteDeleteListItemCommand(object parameter)
        {
            if (this.SelectedItem != null)
            {
                string caption = SimpleMultiStringEditStrings.DeleteCaption;
                string message = SimpleMultiStringEditStrings.DeleteMessage(this.SelectedItem.Item);

                if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None) == MessageBoxResult.Yes)
                {
                    int selectedIndex = this.SelectedItem.Index;
                    this.Values.RemoveAt(selectedIndex);

                    UpdateStringList();

                    if (selectedIndex < this.Values.Count)
                    {
                        this.SelectedItemIndex = selectedIndex;
                    }
                    else
                    {
                        this.SelectedItemIndex = --selectedIndex;
                    }
                }
            }
        }
        #endregion

        #region Accept/CancelEditCommand
        /// <summary>
        /// The parameter must be a StringItem, or item is null and the next line throws. The edited
        /// text is written back into Values at the item's Index. Only StringListView is raised,
        /// because StringList is not rebuilt.
        /// </summary>
        private void ExecuteAcceptEditCommand(object parameter)
        {
            StringItem item = parameter as StringItem;

            this.Values[item.Index] = item.Item;
            OnPropertyChanged("StringListView");

            item.IsItemBeingEdited = false;
            this.SelectedItemIndex = item.Index;
            this._inEditMode = false;
            this._newItemMode = false;
        }

        /// <summary>
        /// In new-item mode, the placeholder is removed from Values and the first item is selected.
        /// In edit mode, the item's text is restored from Values. When neither flag is set, as when
        /// the grid loses focus outside an edit, nothing happens.
        /// </summary>
        private void ExecuteCancelEditCommand(object parameter)
        {
            StringItem item = parameter as StringItem;

            if (this._newItemMode)
            {
                // User canceled out of new item edit mode.  Remove that item
                this.Values.RemoveAt(item.Index);
                this._newItemMode = false;
                this.UpdateStringList();
                this.SelectedItemIndex = 0;
            }
            else if (this._inEditMode)
            {
                item.Item = this.Values[item.Index];
                item.IsItemBeingEdited = false;
                this._inEditMode = false;
                this.SelectedItemIndex = item.Index;
            }
        }
        #endregion

        #region MoveListItemUp/DownCommand
        /// <summary>
        /// Disabled for the first item (Index 0), since it cannot move higher.
        /// </summary>
        private bool CanExecuteMoveListItemUpCommand(object parameter)
        {
            return this.SelectedItem != null && this.SelectedItem.Index > 0 && !this.IsEditMode;
        }

        /// <summary>
        /// Disabled for the last item, whose Index equals Count - 1.
        /// </summary>
        private bool CanExecuteMoveListItemDownCommand(object parameter)
        {
            return this.SelectedItem != null && this.Values != null && this.SelectedItem.Index < this.Values.Count - 1 && !this.IsEditMode;
        }

        /// <summary>
        /// The prefix decrement makes Move(index, index - 1) and leaves index at the item's new
        /// position: an item at 3 moves to 2, and 2 is then selected.
        /// </summary>
        private void ExecuteMoveListItemUpCommand(object parameter)
        {
            int index = this.SelectedItem.Index;
            this.Values.Move(index, --index);
            this.UpdateStringList();
            this.SelectedItemIndex = index;
        }

        /// <summary>
        /// The mirror of moving up: an item at 1 moves to 2, and 2 is selected.
        /// </summary>
        private void ExecuteMoveListItemDownCommand(object parameter)
        {
            int index = this.SelectedItem.Index;
            this.Values.Move(index, ++index);
            this.UpdateStringList();
            this.SelectedItemIndex = index;
        }
        #endregion
        #endregion

        #region Helper Methods
        /// <summary>
        /// Pairs each string with its position, since accept, cancel, delete and move all address
        /// Values through StringItem.Index.
        /// </summary>
        private void UpdateStringList()
        {
            this.StringList = this.Values.Select((s, index) => new StringItem { Item = s, Index = index });
        }
        #endregion
    }

    /// <summary>
    /// Wraps one entry of Values for display. Only IsItemBeingEdited raises change notifications;
    /// Item and Index are plain properties.
    /// </summary>
    public class StringItem : INotifyPropertyChanged
    {
        #region Private fields
        private bool _isItemBeingEdited;
        #endregion

        #region Constructors
        public StringItem()
        {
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

        #region Bindable properties
        public string Item
        {
            get;
            set;
        }

        public bool IsItemBeingEdited
        {
            get
            {
                return this._isItemBeingEdited;
            }
            set
            {
                this._isItemBeingEdited = value;
                OnPropertyChanged("IsItemBeingEdited");
            }
        }

        /// <summary>
        /// Position of the entry in Values when the list was last built; it is correct only until
        /// Values changes again.
        /// </summary>
        public int Index { get; set; }
        #endregion
    }
}
