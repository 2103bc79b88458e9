namespace Obrotro.GroupPolicy.Filters.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3463.22465")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static global::System.Globalization.CultureInfo _culture;
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="Strings"/> class.
        ///   This is mostly used for advanced programmatic access to the ResourceManager.
        /// </summary>
        private Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Filters.Resources.Strings", typeof(Strings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return _culture;
            }
            set {
                _culture = value;
            }
        }
        
        public static string Format(string format, params object[] args) {
            return string.Format(Culture, format, args);
        }
        
        private static string GetString(string name) {
            return ResourceManager.GetString(name, Culture);
        }
        
        public static string Allow { 
            get { return GetString("Allow"); }
        }

        public static string Deny { 
            get { return GetString("Deny"); }
        }

        public static string ErrorNoName { 
            get { return GetString("ErrorNoName"); }
        }

        public static string ErrorInvalidName(string badChars) {
            return Format(GetString("ErrorInvalidName"), badChars);
        }

        public static string ErrorInvalidFilterValue { 
            get { return GetString("ErrorInvalidFilterValue"); }
        }

        public static string AccessControlFilterName { 
            get { return GetString("AccessControlFilterName"); }
        }

        public static string AccessControlSynopsis(string mode, string summary) {
            return Format(GetString("AccessControlSynopsis"), mode, summary);
        }

        public static string AccessControlDescriptionWithout(string mode, string summary) {
            return Format(GetString("AccessControlDescriptionWithout"), mode, summary);
        }

        public static string AccessControlDescriptionWith(string mode, string farm, string condition) {
            return Format(GetString("AccessControlDescriptionWith"), mode, farm, condition);
        }

        public static string AccessControlReportingWithoutAllow { 
            get { return GetString("AccessControlReportingWithoutAllow"); }
        }

        public static string AccessControlReportingWithoutDeny { 
            get { return GetString("AccessControlReportingWithoutDeny"); }
        }

        public static string AccessControlReportingWithAllow(string farm, string condition) {
            return Format(GetString("AccessControlReportingWithAllow"), farm, condition);
        }

        public static string AccessControlReportingWithDeny(string farm, string condition) {
            return Format(GetString("AccessControlReportingWithDeny"), farm, condition);
        }

        public static string AccessControlReportingTrueWithoutAllow { 
            get { return GetString("AccessControlReportingTrueWithoutAllow"); }
        }

        public static string AccessControlReportingTrueWithoutDeny { 
            get { return GetString("AccessControlReportingTrueWithoutDeny"); }
        }

        public static string AccessControlReportingTrueWithAllow(string farm, string condition) {
            return Format(GetString("AccessControlReportingTrueWithAllow"), farm, condition);
        }

        public static string AccessControlReportingTrueWithDeny(string farm, string condition) {
            return Format(GetString("AccessControlReportingTrueWithDeny"), farm, condition);
        }

        public static string AccessControlReportingFalseWithoutAllow { 
            get { return GetString("AccessControlReportingFalseWithoutAllow"); }
        }

        public static string AccessControlReportingFalseWithoutDeny { 
            get { return GetString("AccessControlReportingFalseWithoutDeny"); }
        }

        public static string AccessControlReportingFalseWithAllow(string farm, string condition) {
            return Format(GetString("AccessControlReportingFalseWithAllow"), farm, condition);
        }

        public static string AccessControlReportingFalseWithDeny(string farm, string condition) {
            return Format(GetString("AccessControlReportingFalseWithDeny"), farm, condition);
        }

        public static string AccessControlSummary(string farm, string condition) {
            return Format(GetString("AccessControlSummary"), farm, condition);
        }

        public static string AccessControlWithoutAG { 
            get { return GetString("AccessControlWithoutAG"); }
        }

        public static string AccessControlErrorNoAG { 
            get { return GetString("AccessControlErrorNoAG"); }
        }

        public static string ClientIPFilterName { 
            get { return GetString("ClientIPFilterName"); }
        }

        public static string ClientIPSynopsis(string mode, string summary) {
            return Format(GetString("ClientIPSynopsis"), mode, summary);
        }

        public static string ClientIPDescription(string mode, string summary) {
            return Format(GetString("ClientIPDescription"), mode, summary);
        }

        public static string ClientIPReportingAllow(string summary) {
            return Format(GetString("ClientIPReportingAllow"), summary);
        }

        public static string ClientIPReportingDeny(string summary) {
            return Format(GetString("ClientIPReportingDeny"), summary);
        }

        public static string ClientIPReportingTrueAllow(string summary) {
            return Format(GetString("ClientIPReportingTrueAllow"), summary);
        }

        public static string ClientIPReportingTrueDeny(string summary) {
            return Format(GetString("ClientIPReportingTrueDeny"), summary);
        }

        public static string ClientIPReportingFalseAllow(string summary) {
            return Format(GetString("ClientIPReportingFalseAllow"), summary);
        }

        public static string ClientIPReportingFalseDeny(string summary) {
            return Format(GetString("ClientIPReportingFalseDeny"), summary);
        }

        public static string ClientIPErrorEmptyString { 
            get { return GetString("ClientIPErrorEmptyString"); }
        }

        public static string ClientNameFilterName { 
            get { return GetString("ClientNameFilterName"); }
        }

        public static string ClientNameSynopsis(string mode, string summary) {
            return Format(GetString("ClientNameSynopsis"), mode, summary);
        }

        public static string ClientNameDescription(string mode, string summary) {
            return Format(GetString("ClientNameDescription"), mode, summary);
        }

        public static string ClientNameReportingAllow(string summary) {
            return Format(GetString("ClientNameReportingAllow"), summary);
        }

        public static string ClientNameReportingDeny(string summary) {
            return Format(GetString("ClientNameReportingDeny"), summary);
        }

        public static string ClientNameReportingTrueAllow(string summary) {
            return Format(GetString("ClientNameReportingTrueAllow"), summary);
        }

        public static string ClientNameReportingTrueDeny(string summary) {
            return Format(GetString("ClientNameReportingTrueDeny"), summary);
        }

        public static string ClientNameReportingFalseAllow(string summary) {
            return Format(GetString("ClientNameReportingFalseAllow"), summary);
        }

        public static string ClientNameReportingFalseDeny(string summary) {
            return Format(GetString("ClientNameReportingFalseDeny"), summary);
        }

        public static string ClientNameErrorEmptyName { 
            get { return GetString("ClientNameErrorEmptyName"); }
        }

        public static string ClientNameErrorInvalidName { 
            get { return GetString("ClientNameErrorInvalidName"); }
        }

        public static string ClientNameValidCharacters { 
            get { return GetString("ClientNameValidCharacters"); }
        }

        public static string DesktopGroupFilterName { 
            get { return GetString("DesktopGroupFilterName"); }
        }

        public static string DesktopGroupSynopsis(string mode, string summary) {
            return Format(GetString("DesktopGroupSynopsis"), mode, summary);
        }

        public static string DesktopGroupDescription(string mode, string summary) {
            return Format(GetString("DesktopGroupDescription"), mode, summary);
        }

        public static string DesktopGroupReportingAllow(string summary) {
            return Format(GetString("DesktopGroupReportingAllow"), summary);
        }

        public static string DesktopGroupReportingDeny(string summary) {
            return Format(GetString("DesktopGroupReportingDeny"), summary);
        }

        public static string DesktopGroupReportingTrueAllow(string summary) {
            return Format(GetString("DesktopGroupReportingTrueAllow"), summary);
        }

        public static string DesktopGroupReportingTrueDeny(string summary) {
            return Format(GetString("DesktopGroupReportingTrueDeny"), summary);
        }

        public static string DesktopGroupReportingFalseAllow(string summary) {
            return Format(GetString("DesktopGroupReportingFalseAllow"), summary);
        }

        public static string DesktopGroupReportingFalseDeny(string summary) {
            return Format(GetString("DesktopGroupReportingFalseDeny"), summary);
        }

        public static string DesktopGroupUnknown(string guid) {
            return Format(GetString("DesktopGroupUnknown"), guid);
        }

        public static string DesktopTagFilterName { 
            get { return GetString("DesktopTagFilterName"); }
        }

        public static string DesktopTagSynopsis(string mode, string summary) {
            return Format(GetString("DesktopTagSynopsis"), mode, summary);
        }

        public static string DesktopTagDescription(string mode, string summary) {
            return Format(GetString("DesktopTagDescription"), mode, summary);
        }

        public static string DesktopTagReportingAllow(string summary) {
            return Format(GetString("DesktopTagReportingAllow"), summary);
        }

        public static string DesktopTagReportingDeny(string summary) {
            return Format(GetString("DesktopTagReportingDeny"), summary);
        }

        public static string DesktopTagReportingTrueAllow(string summary) {
            return Format(GetString("DesktopTagReportingTrueAllow"), summary);
        }

        public static string DesktopTagReportingTrueDeny(string summary) {
            return Format(GetString("DesktopTagReportingTrueDeny"), summary);
        }

        public static string DesktopTagReportingFalseAllow(string summary) {
            return Format(GetString("DesktopTagReportingFalseAllow"), summary);
        }

        public static string DesktopTagReportingFalseDeny(string summary) {
            return Format(GetString("DesktopTagReportingFalseDeny"), summary);
        }

        public static string DesktopTagUnknown(string guid) {
            return Format(GetString("DesktopTagUnknown"), guid);
        }

        public static string DesktopKindFilterName { 
            get { return GetString("DesktopKindFilterName"); }
        }

        public static string DesktopKindSynopsis(string mode, string summary) {
            return Format(GetString("DesktopKindSynopsis"), mode, summary);
        }

        public static string DesktopKindDescription(string mode, string summary) {
            return Format(GetString("DesktopKindDescription"), mode, summary);
        }

        public static string DesktopKindReportingAllow(string summary) {
            return Format(GetString("DesktopKindReportingAllow"), summary);
        }

        public static string DesktopKindReportingDeny(string summary) {
            return Format(GetString("DesktopKindReportingDeny"), summary);
        }

        public static string DesktopKindReportingTrueAllow(string summary) {
            return Format(GetString("DesktopKindReportingTrueAllow"), summary);
        }

        public static string DesktopKindReportingTrueDeny(string summary) {
            return Format(GetString("DesktopKindReportingTrueDeny"), summary);
        }

        public static string DesktopKindReportingFalseAllow(string summary) {
            return Format(GetString("DesktopKindReportingFalseAllow"), summary);
        }

        public static string DesktopKindReportingFalseDeny(string summary) {
            return Format(GetString("DesktopKindReportingFalseDeny"), summary);
        }

        public static string DesktopKindPrivate { 
            get { return GetString("DesktopKindPrivate"); }
        }

        public static string DesktopKindShared { 
            get { return GetString("DesktopKindShared"); }
        }

        public static string DesktopKindAppPublishing { 
            get { return GetString("DesktopKindAppPublishing"); }
        }

        public static string OUFilterName { 
            get { return GetString("OUFilterName"); }
        }

        public static string OUSynopsis(string mode, string summary) {
            return Format(GetString("OUSynopsis"), mode, summary);
        }

        public static string OUDescription(string mode, string summary) {
            return Format(GetString("OUDescription"), mode, summary);
        }

        public static string OUReportingAllow(string summary) {
            return Format(GetString("OUReportingAllow"), summary);
        }

        public static string OUReportingDeny(string summary) {
            return Format(GetString("OUReportingDeny"), summary);
        }

        public static string OUReportingTrueAllow(string summary) {
            return Format(GetString("OUReportingTrueAllow"), summary);
        }

        public static string OUReportingTrueDeny(string summary) {
            return Format(GetString("OUReportingTrueDeny"), summary);
        }

        public static string OUReportingFalseAllow(string summary) {
            return Format(GetString("OUReportingFalseAllow"), summary);
        }

        public static string OUReportingFalseDeny(string summary) {
            return Format(GetString("OUReportingFalseDeny"), summary);
        }

        public static string OUErrorNotFound { 
            get { return GetString("OUErrorNotFound"); }
        }

        public static string OUErrorAmbiguous(string name) {
            return Format(GetString("OUErrorAmbiguous"), name);
        }

        public static string OUErrorDNEmpty { 
            get { return GetString("OUErrorDNEmpty"); }
        }

        public static string OUErrorInvalidParameters { 
            get { return GetString("OUErrorInvalidParameters"); }
        }

        public static string WorkerGroupFilterName { 
            get { return GetString("WorkerGroupFilterName"); }
        }

        public static string WorkerGroupSynopsis(string mode, string summary) {
            return Format(GetString("WorkerGroupSynopsis"), mode, summary);
        }

        public static string WorkerGroupDescription(string mode, string summary) {
            return Format(GetString("WorkerGroupDescription"), mode, summary);
        }

        public static string WorkerGroupReportingAllow(string summary) {
            return Format(GetString("WorkerGroupReportingAllow"), summary);
        }

        public static string WorkerGroupReportingDeny(string summary) {
            return Format(GetString("WorkerGroupReportingDeny"), summary);
        }

        public static string WorkerGroupReportingTrueAllow(string summary) {
            return Format(GetString("WorkerGroupReportingTrueAllow"), summary);
        }

        public static string WorkerGroupReportingTrueDeny(string summary) {
            return Format(GetString("WorkerGroupReportingTrueDeny"), summary);
        }

        public static string WorkerGroupReportingFalseAllow(string summary) {
            return Format(GetString("WorkerGroupReportingFalseAllow"), summary);
        }

        public static string WorkerGroupReportingFalseDeny(string summary) {
            return Format(GetString("WorkerGroupReportingFalseDeny"), summary);
        }

        public static string UserFilterName { 
            get { return GetString("UserFilterName"); }
        }

        public static string UserSynopsis(string mode, string summary) {
            return Format(GetString("UserSynopsis"), mode, summary);
        }

        public static string UserDescription(string mode, string summary) {
            return Format(GetString("UserDescription"), mode, summary);
        }

        public static string UserReportingAllow(string summary) {
            return Format(GetString("UserReportingAllow"), summary);
        }

        public static string UserReportingDeny(string summary) {
            return Format(GetString("UserReportingDeny"), summary);
        }

        public static string UserReportingTrueAllow(string summary) {
            return Format(GetString("UserReportingTrueAllow"), summary);
        }

        public static string UserReportingTrueDeny(string summary) {
            return Format(GetString("UserReportingTrueDeny"), summary);
        }

        public static string UserReportingFalseAllow(string summary) {
            return Format(GetString("UserReportingFalseAllow"), summary);
        }

        public static string UserReportingFalseDeny(string summary) {
            return Format(GetString("UserReportingFalseDeny"), summary);
        }

        public static string UserErrorResolveFailed(string name) {
            return Format(GetString("UserErrorResolveFailed"), name);
        }

        public static string AccessControlWithAG { 
            get { return GetString("AccessControlWithAG"); }
        }

        public static string AccessControlFilterExplanation { 
            get { return GetString("AccessControlFilterExplanation"); }
        }

        public static string ClientIPFilterExplanation { 
            get { return GetString("ClientIPFilterExplanation"); }
        }

        public static string ClientNameFilterExplanation { 
            get { return GetString("ClientNameFilterExplanation"); }
        }

        public static string DesktopGroupFilterExplanation { 
            get { return GetString("DesktopGroupFilterExplanation"); }
        }

        public static string DesktopTagFilterExplanation { 
            get { return GetString("DesktopTagFilterExplanation"); }
        }

        public static string DesktopKindFilterExplanation { 
            get { return GetString("DesktopKindFilterExplanation"); }
        }

        public static string OUFilterExplanation { 
            get { return GetString("OUFilterExplanation"); }
        }

        public static string WorkerGroupFilterExplanation { 
            get { return GetString("WorkerGroupFilterExplanation"); }
        }

        public static string UserFilterExplanation { 
            get { return GetString("UserFilterExplanation"); }
        }

        public static string InvalidUuid { 
            get { return GetString("InvalidUuid"); }
        }

        public static string NoItemFound(string name) {
            return Format(GetString("NoItemFound"), name);
        }

        public static string AmbiguousMatch(string name) {
            return Format(GetString("AmbiguousMatch"), name);
        }

        public static string NoXenDesktopSnapin { 
            get { return GetString("NoXenDesktopSnapin"); }
        }

        public static string NeedXenDesktopSnapin { 
            get { return GetString("NeedXenDesktopSnapin"); }
        }

        public static string ServerGroupFilterEdit_Label { 
            get { return GetString("ServerGroupFilterEdit_Label"); }
        }

        public static string Main_MessageBoxCaption { 
            get { return GetString("Main_MessageBoxCaption"); }
        }

        public static string ErrorCouldNotGetDomain { 
            get { return GetString("ErrorCouldNotGetDomain"); }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3463.22465")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {
            private Raw() {
            }
            
            public static string Allow {
                get {
                    return ResourceManager.GetString("Allow", Culture);
                }
            }
            
            public static string Deny {
                get {
                    return ResourceManager.GetString("Deny", Culture);
                }
            }
            
            public static string ErrorNoName {
                get {
                    return ResourceManager.GetString("ErrorNoName", Culture);
                }
            }
            
            public static string ErrorInvalidName {
                get {
                    return ResourceManager.GetString("ErrorInvalidName", Culture);
                }
            }
            
            public static string ErrorInvalidFilterValue {
                get {
                    return ResourceManager.GetString("ErrorInvalidFilterValue", Culture);
                }
            }
            
            public static string AccessControlFilterName {
                get {
                    return ResourceManager.GetString("AccessControlFilterName", Culture);
                }
            }
            
            public static string AccessControlSynopsis {
                get {
                    return ResourceManager.GetString("AccessControlSynopsis", Culture);
                }
            }
            
            public static string AccessControlDescriptionWithout {
                get {
                    return ResourceManager.GetString("AccessControlDescriptionWithout", Culture);
                }
            }
            
            public static string AccessControlDescriptionWith {
                get {
                    return ResourceManager.GetString("AccessControlDescriptionWith", Culture);
                }
            }
            
            public static string AccessControlReportingWithoutAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingWithoutAllow", Culture);
                }
            }
            
            public static string AccessControlReportingWithoutDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingWithoutDeny", Culture);
                }
            }
            
            public static string AccessControlReportingWithAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingWithAllow", Culture);
                }
            }
            
            public static string AccessControlReportingWithDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingWithDeny", Culture);
                }
            }
            
            public static string AccessControlReportingTrueWithoutAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingTrueWithoutAllow", Culture);
                }
            }
            
            public static string AccessControlReportingTrueWithoutDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingTrueWithoutDeny", Culture);
                }
            }
            
            public static string AccessControlReportingTrueWithAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingTrueWithAllow", Culture);
                }
            }
            
            public static string AccessControlReportingTrueWithDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingTrueWithDeny", Culture);
                }
            }
            
            public static string AccessControlReportingFalseWithoutAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingFalseWithoutAllow", Culture);
                }
            }
            
            public static string AccessControlReportingFalseWithoutDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingFalseWithoutDeny", Culture);
                }
            }
            
            public static string AccessControlReportingFalseWithAllow {
                get {
                    return ResourceManager.GetString("AccessControlReportingFalseWithAllow", Culture);
                }
            }
            
            public static string AccessControlReportingFalseWithDeny {
                get {
                    return ResourceManager.GetString("AccessControlReportingFalseWithDeny", Culture);
                }
            }
            
            public static string AccessControlSummary {
                get {
                    return ResourceManager.GetString("AccessControlSummary", Culture);
                }
            }
            
            public static string AccessControlWithoutAG {
                get {
                    return ResourceManager.GetString("AccessControlWithoutAG", Culture);
                }
            }
            
            public static string AccessControlErrorNoAG {
                get {
                    return ResourceManager.GetString("AccessControlErrorNoAG", Culture);
                }
            }
            
            public static string ClientIPFilterName {
                get {
                    return ResourceManager.GetString("ClientIPFilterName", Culture);
                }
            }
            
            public static string ClientIPSynopsis {
                get {
                    return ResourceManager.GetString("ClientIPSynopsis", Culture);
                }
            }
            
            public static string ClientIPDescription {
                get {
                    return ResourceManager.GetString("ClientIPDescription", Culture);
                }
            }
            
            public static string ClientIPReportingAllow {
                get {
                    return ResourceManager.GetString("ClientIPReportingAllow", Culture);
                }
            }
            
            public static string ClientIPReportingDeny {
                get {
                    return ResourceManager.GetString("ClientIPReportingDeny", Culture);
                }
            }
            
            public static string ClientIPReportingTrueAllow {
                get {
                    return ResourceManager.GetString("ClientIPReportingTrueAllow", Culture);
                }
            }
            
            public static string ClientIPReportingTrueDeny {
                get {
                    return ResourceManager.GetString("ClientIPReportingTrueDeny", Culture);
                }
            }
            
            public static string ClientIPReportingFalseAllow {
                get {
                    return ResourceManager.GetString("ClientIPReportingFalseAllow", Culture);
                }
            }
            
            public static string ClientIPReportingFalseDeny {
                get {
                    return ResourceManager.GetString("ClientIPReportingFalseDeny", Culture);
                }
            }
            
            public static string ClientIPErrorEmptyString {
                get {
                    return ResourceManager.GetString("ClientIPErrorEmptyString", Culture);
                }
            }
            
            public static string ClientNameFilterName {
                get {
                    return ResourceManager.GetString("ClientNameFilterName", Culture);
                }
            }
            
            public static string ClientNameSynopsis {
                get {
                    return ResourceManager.GetString("ClientNameSynopsis", Culture);
                }
            }
            
            public static string ClientNameDescription {
                get {
                    return ResourceManager.GetString("ClientNameDescription", Culture);
                }
            }
            
            public static string ClientNameReportingAllow {
                get {
                    return ResourceManager.GetString("ClientNameReportingAllow", Culture);
                }
            }
            
            public static string ClientNameReportingDeny {
                get {
                    return ResourceManager.GetString("ClientNameReportingDeny", Culture);
                }
            }
            
            public static string ClientNameReportingTrueAllow {
                get {
                    return ResourceManager.GetString("ClientNameReportingTrueAllow", Culture);
                }
            }
            
            public static string ClientNameReportingTrueDeny {
                get {
                    return ResourceManager.GetString("ClientNameReportingTrueDeny", Culture);
                }
            }
            
            public static string ClientNameReportingFalseAllow {
                get {
                    return ResourceManager.GetString("ClientNameReportingFalseAllow", Culture);
                }
            }
            
            public static string ClientNameReportingFalseDeny {
                get {
                    return ResourceManager.GetString("ClientNameReportingFalseDeny", Culture);
                }
            }
            
            public static string ClientNameErrorEmptyName {
                get {
                    return ResourceManager.GetString("ClientNameErrorEmptyName", Culture);
                }
            }
            
            public static string ClientNameErrorInvalidName {
                get {
                    return ResourceManager.GetString("ClientNameErrorInvalidName", Culture);
                }
            }
            
            public static string ClientNameValidCharacters {
                get {
                    return ResourceManager.GetString("ClientNameValidCharacters", Culture);
                }
            }
            
            public static string DesktopGroupFilterName {
                get {
                    return ResourceManager.GetString("DesktopGroupFilterName", Culture);
                }
            }
            
            public static string DesktopGroupSynopsis {
                get {
                    return ResourceManager.GetString("DesktopGroupSynopsis", Culture);
                }
            }
            
            public static string DesktopGroupDescription {
                get {
                    return ResourceManager.GetString("DesktopGroupDescription", Culture);
                }
            }
            
            public static string DesktopGroupReportingAllow {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingAllow", Culture);
                }
            }
            
            public static string DesktopGroupReportingDeny {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingDeny", Culture);
                }
            }
            
            public static string DesktopGroupReportingTrueAllow {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingTrueAllow", Culture);
                }
            }
            
            public static string DesktopGroupReportingTrueDeny {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingTrueDeny", Culture);
                }
            }
            
            public static string DesktopGroupReportingFalseAllow {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingFalseAllow", Culture);
                }
            }
            
            public static string DesktopGroupReportingFalseDeny {
                get {
                    return ResourceManager.GetString("DesktopGroupReportingFalseDeny", Culture);
                }
            }
            
            public static string DesktopGroupUnknown {
                get {
                    return ResourceManager.GetString("DesktopGroupUnknown", Culture);
                }
            }
            
            public static string DesktopTagFilterName {
                get {
                    return ResourceManager.GetString("DesktopTagFilterName", Culture);
                }
            }
            
            public static string DesktopTagSynopsis {
                get {
                    return ResourceManager.GetString("DesktopTagSynopsis", Culture);
                }
            }
            
            public static string DesktopTagDescription {
                get {
                    return ResourceManager.GetString("DesktopTagDescription", Culture);
                }
            }
            
            public static string DesktopTagReportingAllow {
                get {
                    return ResourceManager.GetString("DesktopTagReportingAllow", Culture);
                }
            }
            
            public static string DesktopTagReportingDeny {
                get {
                    return ResourceManager.GetString("DesktopTagReportingDeny", Culture);
                }
            }
            
            public static string DesktopTagReportingTrueAllow {
                get {
                    return ResourceManager.GetString("DesktopTagReportingTrueAllow", Culture);
                }
            }
            
            public static string DesktopTagReportingTrueDeny {
                get {
                    return ResourceManager.GetString("DesktopTagReportingTrueDeny", Culture);
                }
            }
            
            public static string DesktopTagReportingFalseAllow {
                get {
                    return ResourceManager.GetString("DesktopTagReportingFalseAllow", Culture);
                }
            }
            
            public static string DesktopTagReportingFalseDeny {
                get {
                    return ResourceManager.GetString("DesktopTagReportingFalseDeny", Culture);
                }
            }
            
            public static string DesktopTagUnknown {
                get {
                    return ResourceManager.GetString("DesktopTagUnknown", Culture);
                }
            }
            
            public static string DesktopKindFilterName {
                get {
                    return ResourceManager.GetString("DesktopKindFilterName", Culture);
                }
            }
            
            public static string DesktopKindSynopsis {
                get {
                    return ResourceManager.GetString("DesktopKindSynopsis", Culture);
                }
            }
            
            public static string DesktopKindDescription {
                get {
                    return ResourceManager.GetString("DesktopKindDescription", Culture);
                }
            }
            
            public static string DesktopKindReportingAllow {
                get {
                    return ResourceManager.GetString("DesktopKindReportingAllow", Culture);
                }
            }
            
            public static string DesktopKindReportingDeny {
                get {
                    return ResourceManager.GetString("DesktopKindReportingDeny", Culture);
                }
            }
            
            public static string DesktopKindReportingTrueAllow {
                get {
                    return ResourceManager.GetString("DesktopKindReportingTrueAllow", Culture);
                }
            }
            
            public static string DesktopKindReportingTrueDeny {
                get {
                    return ResourceManager.GetString("DesktopKindReportingTrueDeny", Culture);
                }
            }
            
            public static string DesktopKindReportingFalseAllow {
                get {
                    return ResourceManager.GetString("DesktopKindReportingFalseAllow", Culture);
                }
            }
            
            public static string DesktopKindReportingFalseDeny {
                get {
                    return ResourceManager.GetString("DesktopKindReportingFalseDeny", Culture);
                }
            }
            
            public static string DesktopKindPrivate {
                get {
                    return ResourceManager.GetString("DesktopKindPrivate", Culture);
                }
            }
            
            public static string DesktopKindShared {
                get {
                    return ResourceManager.GetString("DesktopKindShared", Culture);
                }
            }
            
            public static string DesktopKindAppPublishing {
                get {
                    return ResourceManager.GetString("DesktopKindAppPublishing", Culture);
                }
            }
            
            public static string OUFilterName {
                get {
                    return ResourceManager.GetString("OUFilterName", Culture);
                }
            }
            
            public static string OUSynopsis {
                get {
                    return ResourceManager.GetString("OUSynopsis", Culture);
                }
            }
            
            public static string OUDescription {
                get {
                    return ResourceManager.GetString("OUDescription", Culture);
                }
            }
            
            public static string OUReportingAllow {
                get {
                    return ResourceManager.GetString("OUReportingAllow", Culture);
                }
            }
            
            public static string OUReportingDeny {
                get {
                    return ResourceManager.GetString("OUReportingDeny", Culture);
                }
            }
            
            public static string OUReportingTrueAllow {
                get {
                    return ResourceManager.GetString("OUReportingTrueAllow", Culture);
                }
            }
            
            public static string OUReportingTrueDeny {
                get {
                    return ResourceManager.GetString("OUReportingTrueDeny", Culture);
                }
            }
            
            public static string OUReportingFalseAllow {
                get {
                    return ResourceManager.GetString("OUReportingFalseAllow", Culture);
                }
            }
            
            public static string OUReportingFalseDeny {
                get {
                    return ResourceManager.GetString("OUReportingFalseDeny", Culture);
                }
            }
            
            public static string OUErrorNotFound {
                get {
                    return ResourceManager.GetString("OUErrorNotFound", Culture);
                }
            }
            
            public static string OUErrorAmbiguous {
                get {
                    return ResourceManager.GetString("OUErrorAmbiguous", Culture);
                }
            }
            
            public static string OUErrorDNEmpty {
                get {
                    return ResourceManager.GetString("OUErrorDNEmpty", Culture);
                }
            }
            
            public static string OUErrorInvalidParameters {
                get {
                    return ResourceManager.GetString("OUErrorInvalidParameters", Culture);
                }
            }
            
            public static string WorkerGroupFilterName {
                get {
                    return ResourceManager.GetString("WorkerGroupFilterName", Culture);
                }
            }
            
            public static string WorkerGroupSynopsis {
                get {
                    return ResourceManager.GetString("WorkerGroupSynopsis", Culture);
                }
            }
            
            public static string WorkerGroupDescription {
                get {
                    return ResourceManager.GetString("WorkerGroupDescription", Culture);
                }
            }
            
            public static string WorkerGroupReportingAllow {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingAllow", Culture);
                }
            }
            
            public static string WorkerGroupReportingDeny {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingDeny", Culture);
                }
            }
            
            public static string WorkerGroupReportingTrueAllow {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingTrueAllow", Culture);
                }
            }
            
            public static string WorkerGroupReportingTrueDeny {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingTrueDeny", Culture);
                }
            }
            
            public static string WorkerGroupReportingFalseAllow {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingFalseAllow", Culture);
                }
            }
            
            public static string WorkerGroupReportingFalseDeny {
                get {
                    return ResourceManager.GetString("WorkerGroupReportingFalseDeny", Culture);
                }
            }
            
            public static string UserFilterName {
                get {
                    return ResourceManager.GetString("UserFilterName", Culture);
                }
            }
            
            public static string UserSynopsis {
                get {
                    return ResourceManager.GetString("UserSynopsis", Culture);
                }
            }
            
            public static string UserDescription {
                get {
                    return ResourceManager.GetString("UserDescription", Culture);
                }
            }
            
            public static string UserReportingAllow {
                get {
                    return ResourceManager.GetString("UserReportingAllow", Culture);
                }
            }
            
            public static string UserReportingDeny {
                get {
                    return ResourceManager.GetString("UserReportingDeny", Culture);
                }
            }
            
            public static string UserReportingTrueAllow {
                get {
                    return ResourceManager.GetString("UserReportingTrueAllow", Culture);
                }
            }
            
            public static string UserReportingTrueDeny {
                get {
                    return ResourceManager.GetString("UserReportingTrueDeny", Culture);
                }
            }
            
            public static string UserReportingFalseAllow {
                get {
                    return ResourceManager.GetString("UserReportingFalseAllow", Culture);
                }
            }
            
            public static string UserReportingFalseDeny {
                get {
                    return ResourceManager.GetString("UserReportingFalseDeny", Culture);
                }
            }
            
            public static string UserErrorResolveFailed {
                get {
                    return ResourceManager.GetString("UserErrorResolveFailed", Culture);
                }
            }
            
            public static string AccessControlWithAG {
                get {
                    return ResourceManager.GetString("AccessControlWithAG", Culture);
                }
            }
            
            public static string AccessControlFilterExplanation {
                get {
                    return ResourceManager.GetString("AccessControlFilterExplanation", Culture);
                }
            }
            
            public static string ClientIPFilterExplanation {
                get {
                    return ResourceManager.GetString("ClientIPFilterExplanation", Culture);
                }
            }
            
            public static string ClientNameFilterExplanation {
                get {
                    return ResourceManager.GetString("ClientNameFilterExplanation", Culture);
                }
            }
            
            public static string DesktopGroupFilterExplanation {
                get {
                    return ResourceManager.GetString("DesktopGroupFilterExplanation", Culture);
                }
            }
            
            public static string DesktopTagFilterExplanation {
                get {
                    return ResourceManager.GetString("DesktopTagFilterExplanation", Culture);
                }
            }
            
            public static string DesktopKindFilterExplanation {
                get {
                    return ResourceManager.GetString("DesktopKindFilterExplanation", Culture);
                }
            }
            
            public static string OUFilterExplanation {
                get {
                    return ResourceManager.GetString("OUFilterExplanation", Culture);
                }
            }
            
            public static string WorkerGroupFilterExplanation {
                get {
                    return ResourceManager.GetString("WorkerGroupFilterExplanation", Culture);
                }
            }
            
            public static string UserFilterExplanation {
                get {
                    return ResourceManager.GetString("UserFilterExplanation", Culture);
                }
            }
            
            public static string InvalidUuid {
                get {
                    return ResourceManager.GetString("InvalidUuid", Culture);
                }
            }
            
            public static string NoItemFound {
                get {
                    return ResourceManager.GetString("NoItemFound", Culture);
                }
            }
            
            public static string AmbiguousMatch {
                get {
                    return ResourceManager.GetString("AmbiguousMatch", Culture);
                }
            }
            
            public static string NoXenDesktopSnapin {
                get {
                    return ResourceManager.GetString("NoXenDesktopSnapin", Culture);
                }
            }
            
            public static string NeedXenDesktopSnapin {
                get {
                    return ResourceManager.GetString("NeedXenDesktopSnapin", Culture);
                }
            }
            
            public static string ServerGroupFilterEdit_Label {
                get {
                    return ResourceManager.GetString("ServerGroupFilterEdit_Label", Culture);
                }
            }
            
            public static string Main_MessageBoxCaption {
                get {
                    return ResourceManager.GetString("Main_MessageBoxCaption", Culture);
                }
            }
            
            public static string ErrorCouldNotGetDomain {
                get {
                    return ResourceManager.GetString("ErrorCouldNotGetDomain", Culture);
                }
            }
        }
    }
}
