namespace Obrotro.GroupPolicy.Schema.Resources {
    using System.Reflection;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        private Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Schema.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Format(string format, params object[] args) {
            return string.Format(Culture, format, args);
        }

        /// <summary>
        ///   Looks up a localized string similar to Group Path.
        /// </summary>
        public static string GroupPath {
            get {
                return Raw.GroupPath;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setting Name.
        /// </summary>
        public static string SettingName {
            get {
                return Raw.SettingName;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Result.
        /// </summary>
        public static string FilterResult {
            get {
                return Raw.FilterResult;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Groups And Settings.
        /// </summary>
        public static string GroupsAndSettings {
            get {
                return Raw.GroupsAndSettings;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filter Results.
        /// </summary>
        public static string FilterResults {
            get {
                return Raw.FilterResults;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Filters.
        /// </summary>
        public static string GroupFilters {
            get {
                return Raw.GroupFilters;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setting Filters.
        /// </summary>
        public static string SettingFilters {
            get {
                return Raw.SettingFilters;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No filtering has been applied to this Resultant Set of Policy. User will receive policies applied to their Active Directory (AD) user account when they login..
        /// </summary>
        public static string NoFilterDescription {
            get {
                return Raw.NoFilterDescription;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TrueAll filters set to TrueDevice details (OS, Platform, hash values, etc.)See event log for specifics on configured filters..
        /// </summary>
        public static string NoFilterResultStringsTrue {
            get {
                return Raw.NoFilterResultStringsTrue;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to FalseFilters set to False indicate policies, such as a websockets policy configured to run on websockets devices,butpolicy will not applyto their session from thisStoreFront..
        /// </summary>
        public static string NoFilterResultStringsFalse {
            get {
                return Raw.NoFilterResultStringsFalse;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to disabled.
        /// </summary>
        public static string Disabled {
            get {
                return Raw.Disabled;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to enabled.
        /// </summary>
        public static string Enabled {
            get {
                return Raw.Enabled;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Setting.
        /// </summary>
        public static string Setting {
            get {
                return Raw.Setting;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        public static string Value {
            get {
                return Raw.Value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Winner.
        /// </summary>
        public static string Winner {
            get {
                return Raw.Winner;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path.
        /// </summary>
        public static string Path {
            get {
                return Raw.Path;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SetValue.
        /// </summary>
        public static string SetValue {
            get {
                return Raw.SetValue;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string State {
            get {
                return Raw.State;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to WinningSetting.
        /// </summary>
        public static string WinningSetting {
            get {
                return Raw.WinningSetting;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create Key.
        /// </summary>
        public static string CreateKey {
            get {
                return Raw.CreateKey;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Key.
        /// </summary>
        public static string DeleteKey {
            get {
                return Raw.DeleteKey;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Tree.
        /// </summary>
        public static string DeleteTree {
            get {
                return Raw.DeleteTree;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Value.
        /// </summary>
        public static string DeleteValue {
            get {
                return Raw.DeleteValue;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Values.
        /// </summary>
        public static string DeleteValues {
            get {
                return Raw.DeleteValues;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extra Registry Settings.
        /// </summary>
        public static string ExtraRegistrySettings {
            get {
                return Raw.ExtraRegistrySettings;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to unformatted value.
        /// </summary>
        public static string FormattedValue {
            get {
                return Raw.FormattedValue;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multistring Label.
        /// </summary>
        public static string MultistringLabel {
            get {
                return Raw.MultistringLabel;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The GroupPolicyObject &apos;{0}&apos; could not be located..
        /// </summary>
        public static string ErrorGpoNotFound(string name) {
            return Format(Raw.ErrorGpoNotFound, name);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to More than one GroupPolicyObject matches the name &apos;{0}&apos;..
        /// </summary>
        public static string ErrorGpoAmbiguousMatch(string name) {
            return Format(Raw.ErrorGpoAmbiguousMatch, name);
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You must specify either the name that exists in the AD or the full path to a local GPO folder..
        /// </summary>
        public static string ErrorFileGpoParams {
            get {
                return Raw.ErrorFileGpoParams;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allowed.
        /// </summary>
        public static string Allowed {
            get {
                return Raw.Allowed;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prohibited.
        /// </summary>
        public static string Prohibited {
            get {
                return Raw.Prohibited;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Functionality is allowed..
        /// </summary>
        public static string GenericAllowedDescription {
            get {
                return Raw.GenericAllowedDescription;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Functionality is prohibited..
        /// </summary>
        public static string GenericProhibitedDescription {
            get {
                return Raw.GenericProhibitedDescription;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Allow (&amp;A).
        /// </summary>
        public static string AllowedLabel {
            get {
                return Raw.AllowedLabel;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disabled (&amp;D).
        /// </summary>
        public static string DisabledLabel {
            get {
                return Raw.DisabledLabel;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled (&amp;E).
        /// </summary>
        public static string EnabledLabel {
            get {
                return Raw.EnabledLabel;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turning Off a setting to protect system security..
        /// </summary>
        public static string GenericDisabledDescription {
            get {
                return Raw.GenericDisabledDescription;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turning On a setting to protect system security..
        /// </summary>
        public static string GenericEnabledDescription {
            get {
                return Raw.GenericEnabledDescription;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prohibit (&amp;P).
        /// </summary>
        public static string ProhibitedLabel {
            get {
                return Raw.ProhibitedLabel;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
        public class Raw {
            
            private Raw() {
            }
            
            /// <summary>
            /// Looks up a localized string similar to Group Path
            /// </summary>
            public static string GroupPath {
                get {
                    return ResourceManager.GetString("GroupPath", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Setting Name
            /// </summary>
            public static string SettingName {
                get {
                    return ResourceManager.GetString("SettingName", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Filter Result
            /// </summary>
            public static string FilterResult {
                get {
                    return ResourceManager.GetString("FilterResult", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Groups And Settings
            /// </summary>
            public static string GroupsAndSettings {
                get {
                    return ResourceManager.GetString("GroupsAndSettings", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Filter Results
            /// </summary>
            public static string FilterResults {
                get {
                    return ResourceManager.GetString("FilterResults", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Group Filters
            /// </summary>
            public static string GroupFilters {
                get {
                    return ResourceManager.GetString("GroupFilters", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Setting Filters
            /// </summary>
            public static string SettingFilters {
                get {
                    return ResourceManager.GetString("SettingFilters", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to No filtering has been applied to this Resultant Set of Policy. User will receive policies applied to their Active Directory (AD) user account when they login.
            /// </summary>
            public static string NoFilterDescription {
                get {
                    return ResourceManager.GetString("NoFilterDescription", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to True
            ///All filters set to True
            ///Device details (OS, Platform, hash values, etc.)
            ///See event log for specifics on configured filters.
            /// </summary>
            public static string NoFilterResultStringsTrue {
                get {
                    return ResourceManager.GetString("NoFilterResultStringsTrue", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to False
            ///Filters set to False indicate policies, such as a websockets policy configured to run on websockets devices,
            ///but
            ///policy will not apply
            ///to their session from this
            ///StoreFront.
            /// </summary>
            public static string NoFilterResultStringsFalse {
                get {
                    return ResourceManager.GetString("NoFilterResultStringsFalse", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to disabled
            /// </summary>
            public static string Disabled {
                get {
                    return ResourceManager.GetString("Disabled", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to enabled
            /// </summary>
            public static string Enabled {
                get {
                    return ResourceManager.GetString("Enabled", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Setting
            /// </summary>
            public static string Setting {
                get {
                    return ResourceManager.GetString("Setting", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Value
            /// </summary>
            public static string Value {
                get {
                    return ResourceManager.GetString("Value", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Winner
            /// </summary>
            public static string Winner {
                get {
                    return ResourceManager.GetString("Winner", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Path
            /// </summary>
            public static string Path {
                get {
                    return ResourceManager.GetString("Path", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to SetValue
            /// </summary>
            public static string SetValue {
                get {
                    return ResourceManager.GetString("SetValue", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to State
            /// </summary>
            public static string State {
                get {
                    return ResourceManager.GetString("State", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to WinningSetting
            /// </summary>
            public static string WinningSetting {
                get {
                    return ResourceManager.GetString("WinningSetting", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Create Key
            /// </summary>
            public static string CreateKey {
                get {
                    return ResourceManager.GetString("CreateKey", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Delete Key
            /// </summary>
            public static string DeleteKey {
                get {
                    return ResourceManager.GetString("DeleteKey", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Delete Tree
            /// </summary>
            public static string DeleteTree {
                get {
                    return ResourceManager.GetString("DeleteTree", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Delete Value
            /// </summary>
            public static string DeleteValue {
                get {
                    return ResourceManager.GetString("DeleteValue", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Delete Values
            /// </summary>
            public static string DeleteValues {
                get {
                    return ResourceManager.GetString("DeleteValues", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Extra Registry Settings
            /// </summary>
            public static string ExtraRegistrySettings {
                get {
                    return ResourceManager.GetString("ExtraRegistrySettings", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to unformatted value
            /// </summary>
            public static string FormattedValue {
                get {
                    return ResourceManager.GetString("FormattedValue", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Multistring Label
            /// </summary>
            public static string MultistringLabel {
                get {
                    return ResourceManager.GetString("MultistringLabel", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to The GroupPolicyObject &apos;{0}&apos; could not be located.
            /// </summary>
            public static string ErrorGpoNotFound {
                get {
                    return ResourceManager.GetString("ErrorGpoNotFound", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to More than one GroupPolicyObject matches the name &apos;{0}&apos;.
            /// </summary>
            public static string ErrorGpoAmbiguousMatch {
                get {
                    return ResourceManager.GetString("ErrorGpoAmbiguousMatch", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to You must specify either the name that exists in the AD or the full path to a local GPO folder.
            /// </summary>
            public static string ErrorFileGpoParams {
                get {
                    return ResourceManager.GetString("ErrorFileGpoParams", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Allowed
            /// </summary>
            public static string Allowed {
                get {
                    return ResourceManager.GetString("Allowed", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Prohibited
            /// </summary>
            public static string Prohibited {
                get {
                    return ResourceManager.GetString("Prohibited", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Functionality is allowed.
            /// </summary>
            public static string GenericAllowedDescription {
                get {
                    return ResourceManager.GetString("GenericAllowedDescription", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Functionality is prohibited.
            /// </summary>
            public static string GenericProhibitedDescription {
                get {
                    return ResourceManager.GetString("GenericProhibitedDescription", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Allow (&amp;A)
            /// </summary>
            public static string AllowedLabel {
                get {
                    return ResourceManager.GetString("AllowedLabel", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Disabled (&amp;D)
            /// </summary>
            public static string DisabledLabel {
                get {
                    return ResourceManager.GetString("DisabledLabel", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Enabled (&amp;E)
            /// </summary>
            public static string EnabledLabel {
                get {
                    return ResourceManager.GetString("EnabledLabel", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Turning Off a setting to protect system security.
            /// </summary>
            public static string GenericDisabledDescription {
                get {
                    return ResourceManager.GetString("GenericDisabledDescription", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Turning On a setting to protect system security.
            /// </summary>
            public static string GenericEnabledDescription {
                get {
                    return ResourceManager.GetString("GenericEnabledDescription", resourceCulture);
                }
            }            
            /// <summary>
            /// Looks up a localized string similar to Prohibit (&amp;P)
            /// </summary>
            public static string ProhibitedLabel {
                get {
                    return ResourceManager.GetString("ProhibitedLabel", resourceCulture);
                }
            }
        }
    }
}
