namespace Obrotro.GroupPolicy.Filters.Resources {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class DesktopTagFilterStrings {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static global::System.Globalization.CultureInfo _culture;
        
        private DesktopTagFilterStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Filters.Resources.DesktopTagFilterStrings", typeof(DesktopTagFilterStrings).Assembly);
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

        public static global::System.String DesktopTagLabel {
            get {
                return Raw.DesktopTagLabel;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {
            private Raw() {}

            public static global::System.String DesktopTagLabel {
                get {
                    return ResourceManager.GetString("DesktopTagLabel", Culture);
                }
            }
        }
    }
}
