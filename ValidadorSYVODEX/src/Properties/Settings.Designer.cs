namespace ValidadorSYVODEX.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://validaciones.example/ws/WSServicioPenitenciario.php")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValidadorSYVODEX_ValidacionPenitenciario_ValidacionServicio {
            get {
                return ((string)(this["ValidadorSYVODEX_ValidacionPenitenciario_ValidacionServicio"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://validaciones.example/ws/WSValidacionJerSalud.php")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValidadorSYVODEX_ValidacionJerarquicos_ValidacionServicio {
            get {
                return ((string)(this["ValidadorSYVODEX_ValidacionJerarquicos_ValidacionServicio"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://padron.example/wsPadron.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValidadorSYVODEX_ValidacionOSPEOMIP_wsPadron {
            get {
                return ((string)(this["ValidadorSYVODEX_ValidacionOSPEOMIP_wsPadron"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://padron.example/wsPadron.asmx")]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        public string ValidadorSYVODEX_ValidacionPenitenciarioCancelacion_wsPadron {
            get {
                return ((string)(this["ValidadorSYVODEX_ValidacionPenitenciarioCancelacion_wsPadron"]));
            }
        }
    }
}
