namespace Obrotro.GroupPolicy.Filters.Resources {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class AccessControlFilterStrings {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static global::System.Globalization.CultureInfo _culture;
        
        private AccessControlFilterStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Filters.Resources.AccessControlFilterStrings", typeof(AccessControlFilterStrings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }
        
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

        public static global::System.String AccessCondition {
            get {
                return Raw.AccessCondition;
            }
        }

        public static global::System.String AGFarmName {
            get {
                return Raw.AGFarmName;
            }
        }

        public static global::System.String ConnectionType {
            get {
                return Raw.ConnectionType;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {
            private Raw() {}

            public static global::System.String AccessCondition {
                get {
                    return ResourceManager.GetString("AccessCondition", Culture);
                }
            }

            public static global::System.String AGFarmName {
                get {
                    return ResourceManager.GetString("AGFarmName", Culture);
                }
            }

            public static global::System.String ConnectionType {
                get {
                    return ResourceManager.GetString("ConnectionType", Culture);
                }
            }
        }
    }
}
