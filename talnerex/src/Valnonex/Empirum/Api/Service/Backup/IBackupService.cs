namespace Valnonex.Empirum.Api.Service.Backup
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Valnonex.Empirum.Api.Service.Backup.IBackupService")]
    public interface IBackupService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupService/GetEasyRecoveryTemplates", ReplyAction="http://tempuri.org/IBackupService/GetEasyRecoveryTemplatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IBackupService/GetEasyRecoveryTemplatesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ERTemplateResponse GetEasyRecoveryTemplates(ERTemplateRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupService/GetEasyRecoveryImagesForClient", ReplyAction="http://tempuri.org/IBackupService/GetEasyRecoveryImagesForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IBackupService/GetEasyRecoveryImagesForClientServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        ERImageResponse GetEasyRecoveryImagesForClient(ERImageRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBackupService/RecoverComputer", ReplyAction="http://tempuri.org/IBackupService/RecoverComputerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Common.ServiceFault), Action="http://tempuri.org/IBackupService/RecoverComputerServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Common")]
        RecoverComputerResponse RecoverComputer(RecoverComputerRequest Request);
    }
}
