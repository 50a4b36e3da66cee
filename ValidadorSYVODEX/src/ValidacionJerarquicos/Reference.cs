namespace ValidadorSYVODEX.ValidacionJerarquicos {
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
        
        private System.Threading.SendOrPostCallback validarXMLOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public ValidacionServicio() {
            this.Url = global::ValidadorSYVODEX.Properties.Settings.Default.ValidadorSYVODEX_ValidacionJerarquicos_ValidacionServicio;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event validarXMLCompletedEventHandler validarXMLCompleted;
        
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
        
        public void validarXMLAsync(string version, string empresa, string actividad, string licencia, string mensaje) {
            this.validarXMLAsync(version, empresa, actividad, licencia, mensaje, null);
        }
        
        public void validarXMLAsync(string version, string empresa, string actividad, string licencia, string mensaje, object userState) {
            if ((this.validarXMLOperationCompleted == null)) {
                this.validarXMLOperationCompleted = new System.Threading.SendOrPostCallback(this.OnvalidarXMLOperationCompleted);
            }
            this.InvokeAsync("validarXML", new object[] {
                        version,
                        empresa,
                        actividad,
                        licencia,
                        mensaje}, this.validarXMLOperationCompleted, userState);
        }
        
        private void OnvalidarXMLOperationCompleted(object arg) {
            if ((this.validarXMLCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.validarXMLCompleted(this, new validarXMLCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    public delegate void validarXMLCompletedEventHandler(object sender, validarXMLCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class validarXMLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal validarXMLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
