namespace Valnonex.Empirum.Api.Service.V14SP1.SWMService {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valnonex.com", ConfigurationName="Valnonex.Empirum.Api.Service.V14SP1.SWMService.ISWMService")]
    public interface ISWMService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ISWMService/GetSoftwarePackages", ReplyAction="http://valnonex.com/ISWMService/GetSoftwarePackagesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ISWMService/GetSoftwarePackagesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        SoftwarePackageResponse GetSoftwarePackages(SoftwarePackageRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ISWMService/GetSoftwareClasses", ReplyAction="http://valnonex.com/ISWMService/GetSoftwareClassesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ISWMService/GetSoftwareClassesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        SoftwareClassResponse GetSoftwareClasses(SoftwareClassRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/ISWMService/ReinstallSoftware", ReplyAction="http://valnonex.com/ISWMService/ReinstallSoftwareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/ISWMService/ReinstallSoftwareServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        ReinstallSoftwareResponse ReinstallSoftware(ReinstallSoftwareRequest Request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SoftwareClassType", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.SWM.EmpirumAPI.Con" +
        "tractTypes")]
    public enum SoftwareClassType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndClasses = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrClasses = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndOrClasses = 2,
    }
}
