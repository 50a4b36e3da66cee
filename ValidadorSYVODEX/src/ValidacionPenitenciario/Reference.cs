namespace ValidadorSYVODEX.ValidacionPenitenciario {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ValidacionBinding", Namespace="urn:Validacion")]
    public class ValidacionServicio : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ValidacionServicio() {
            this.Url = global::ValidadorSYVODEX.Properties.Settings.Default.ValidadorSYVODEX_ValidacionPenitenciario_ValidacionServicio;
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:Validacion#validarXML", RequestNamespace="urn:Validacion", ResponseNamespace="urn:Validacion")]
        [return: System.Xml.Serialization.SoapElementAttribute("respuesta")]
        public string validarXML(string version, string empresa, string actividad, string licencia, string mensaje) {
            object[] results = this.Invoke("validarXML", new object[] {
                        version,
                        empresa,
                        actividad,
                        licencia,
                        mensaje});
            return ((string)(results[0]));
        }
    }
}
