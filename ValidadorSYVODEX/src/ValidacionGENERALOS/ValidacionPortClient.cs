namespace ValidadorSYVODEX.ValidacionGENERALOS {
    using System.Diagnostics;
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:Validacion", ConfigurationName="ValidacionGENERALOS.ValidacionPort")]
    public interface ValidacionPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Validacion#validarXML", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="respuesta")]
        string validarXML(string version, string empresa, string actividad, string licencia, string mensaje);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ValidacionPortClient : System.ServiceModel.ClientBase<ValidacionPort>, ValidacionPort {
        
        public ValidacionPortClient() {
        }
        
        public ValidacionPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ValidacionPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ValidacionPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ValidacionPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string validarXML(string version, string empresa, string actividad, string licencia, string mensaje) {
            return base.Channel.validarXML(version, empresa, actividad, licencia, mensaje);
        }
    }
}
