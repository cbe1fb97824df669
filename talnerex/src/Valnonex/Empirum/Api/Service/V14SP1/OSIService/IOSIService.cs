namespace Valnonex.Empirum.Api.Service.V14SP1.OSIService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valnonex.com", ConfigurationName="Valnonex.Empirum.Api.Service.V14SP1.OSIService.IOSIService")]
    public interface IOSIService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IOSIService/GetOSTemplates", ReplyAction="http://valnonex.com/IOSIService/GetOSTemplatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IOSIService/GetOSTemplatesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        OSTemplateResponse GetOSTemplates(OSTemplateRequest Request);
    }
}
