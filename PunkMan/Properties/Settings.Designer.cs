namespace PunkMan.Properties {
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings m_DefaultInstance;

        private static object m_SyncObject = new object();

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static Settings Default {
            get {
                if ((m_DefaultInstance == null)) {
                    System.Threading.Monitor.Enter(m_SyncObject);
                    if ((m_DefaultInstance == null)) {
                        try {
                            m_DefaultInstance = new Settings();
                        }
                        finally {
                            System.Threading.Monitor.Exit(m_SyncObject);
                        }
                    }
                    else {
                        System.Threading.Monitor.Exit(m_SyncObject);
                    }
                }
                return m_DefaultInstance;
            }
        }
    }
}
