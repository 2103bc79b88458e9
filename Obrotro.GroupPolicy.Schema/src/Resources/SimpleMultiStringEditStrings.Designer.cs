namespace Obrotro.GroupPolicy.Schema.Resources
{
    /// <summary>
    /// Provides strings for localization.
    /// </summary>
    /// <remarks>
    /// If you do not see static methods for string properties, make sure InternalsVisibleTo is
    /// specified for this assembly in source.
    /// 
    /// If you do not see any localizable strings, make sure you have a resource file all lower
    /// case and the same as your file name.
    /// </remarks>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.PublicResXFileCodeGeneratorEx", "1.0.3532.31437")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class SimpleMultiStringEditStrings
    {
        static private global::System.Resources.ResourceManager _resourceManager;
        static private global::System.Globalization.CultureInfo _culture;
        
        private SimpleMultiStringEditStrings()
        {
        }
        
        /// <summary>
        /// Gets the ResourceManager in use for this instance.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        static public global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resourceManager, null))
                {
                    var temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Schema.Resources.SimpleMultiStringEditStrings", typeof(SimpleMultiStringEditStrings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        /// Gets or sets the culture to use for string lookups.
        /// </summary>
        /// <remarks>
        /// This is only necessary when a different culture is needed than the culture running the thread.
        /// </remarks>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        static public global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value;
            }
        }

        /// <summary>
        /// Localizes a format string.
        /// </summary>
        /// <param name="format">String to format.</param>
        /// <param name="args">Arguments to the format string.</param>
        /// <returns>Localized string.</returns>
        static public string Format(string format, params object[] args)
        {
            return string.Format(Culture, format, args);
        }

        /// <summary>
        /// Retrieves the text for the OK label on the accept button on the string list editor. (OK)
        /// </summary>
        static public string AcceptButton
        {
            get
            {
                return Raw.AcceptButton;
            }
        }

        /// <summary>
        /// Retrieves the text for the Cancel label on the cancel button on the string list editor. (Cancel)
        /// </summary>
        static public string CancelButton
        {
            get
            {
                return Raw.CancelButton;
            }
        }

        /// <summary>
        /// Retrieves the text for the Delete label on the delete button on the string list editor. (Delete)
        /// </summary>
        static public string DeleteButton
        {
            get
            {
                return Raw.DeleteButton;
            }
        }

        /// <summary>
        /// Retrieves the title text on deleting a string from the string list editor. (Confirm Deletion)
        /// </summary>
        static public string DeleteCaption
        {
            get
            {
                return Raw.DeleteCaption;
            }
        }

        /// <summary>
        /// Retrieves the text for the confirmation dialog for deleting a string from the string list editor. (Are you sure you wish to delete {0}?)
        /// </summary>
        static public string DeleteMessage(string itemName)
        {
            return Format(Raw.DeleteMessage, itemName);
        }

        /// <summary>
        /// Retrieves the text for the Edit label on the edit button on the string list editor. (Edit)
        /// </summary>
        static public string EditButton
        {
            get
            {
                return Raw.EditButton;
            }
        }

        /// <summary>
        /// Retrieves the text for the Move Down label on the move down button on the string list editor. (Move Down)
        /// </summary>
        static public string MoveDownButton
        {
            get
            {
                return Raw.MoveDownButton;
            }
        }

        /// <summary>
        /// Retrieves the text for the Move Up label on the move up button on the string list editor. (Move Up)
        /// </summary>
        static public string MoveUpButton
        {
            get
            {
                return Raw.MoveUpButton;
            }
        }

        /// <summary>
        /// Retrieves the text for the New label on the new button on the string list editor. (New)
        /// </summary>
        static public string NewButton
        {
            get
            {
                return Raw.NewButton;
            }
        }

        /// <summary>
        /// Provides raw resource strings that are unprocessed.  Text will not localized correctly.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.PublicResXFileCodeGeneratorEx", "1.0.3532.31437")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw
        {
            private Raw()
            {
            }

            /// <summary>
            /// Retrieves the text for the OK label on the accept button on the string list editor. (OK)
            /// </summary>
            static public string AcceptButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("AcceptButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the Cancel label on the cancel button on the string list editor. (Cancel)
            /// </summary>
            static public string CancelButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("CancelButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the Delete label on the delete button on the string list editor. (Delete)
            /// </summary>
            static public string DeleteButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("DeleteButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the title text on deleting a string from the string list editor. (Confirm Deletion)
            /// </summary>
            static public string DeleteCaption
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("DeleteCaption", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the confirmation dialog for deleting a string from the string list editor. (Are you sure you wish to delete {0}?)
            /// </summary>
            static public string DeleteMessage
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("DeleteMessage", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the Edit label on the edit button on the string list editor. (Edit)
            /// </summary>
            static public string EditButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("EditButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the Move Down label on the move down button on the string list editor. (Move Down)
            /// </summary>
            static public string MoveDownButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("MoveDownButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the Move Up label on the move up button on the string list editor. (Move Up)
            /// </summary>
            static public string MoveUpButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("MoveUpButton", SimpleMultiStringEditStrings.Culture);
                }
            }

            /// <summary>
            /// Retrieves the text for the New label on the new button on the string list editor. (New)
            /// </summary>
            static public string NewButton
            {
                get
                {
                    return SimpleMultiStringEditStrings.ResourceManager.GetString("NewButton", SimpleMultiStringEditStrings.Culture);
                }
            }
        }
    }
}
