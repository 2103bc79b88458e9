namespace Obrotro.GroupPolicy.Filters.Resources {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class DesktopGroupFilterStrings {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        private static global::System.Globalization.CultureInfo _culture;
        
        private DesktopGroupFilterStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obrotro.GroupPolicy.Filters.Resources.DesktopGroupFilterStrings", typeof(DesktopGroupFilterStrings).Assembly);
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

        public static global::System.String DesktopGroup {
            get {
                return Raw.DesktopGroup;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3532.31437")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public class Raw {
            private Raw() {}

            public static global::System.String DesktopGroup {
                get {
                    return ResourceManager.GetString("DesktopGroup", Culture);
                }
            }
        }
    }
}
