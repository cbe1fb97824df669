namespace Valnonex.Empirum.Api.Service.V14SP1.BackupService {
    
    
    /// <summary>
    /// Das XML-Codemodell für diese Datei wurde von einem Tool generiert.
    /// 
    ///     Änderungen an dieser Datei können falsches Verhalten verursachen und gehen verloren, wenn
    ///     der Code neu generiert wird.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valnonex.com", ConfigurationName="Valnonex.Empirum.Api.Service.V14SP1.BackupService.IBackupService")]
    public interface IBackupService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IBackupService/GetEasyRecoveryTemplates", ReplyAction="http://valnonex.com/IBackupService/GetEasyRecoveryTemplatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IBackupService/GetEasyRecoveryTemplatesServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.BackupService.ERTemplateResponse GetEasyRecoveryTemplates(Valnonex.Empirum.Api.Service.V14SP1.BackupService.ERTemplateRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IBackupService/GetEasyRecoveryImagesForClient", ReplyAction="http://valnonex.com/IBackupService/GetEasyRecoveryImagesForClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IBackupService/GetEasyRecoveryImagesForClientServiceFaultFault" +
            "", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.BackupService.ERImageResponse GetEasyRecoveryImagesForClient(Valnonex.Empirum.Api.Service.V14SP1.BackupService.ERImageRequest Request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valnonex.com/IBackupService/RecoverComputer", ReplyAction="http://valnonex.com/IBackupService/RecoverComputerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Valnonex.Empirum.Common.Wcf.ServiceFault), Action="http://valnonex.com/IBackupService/RecoverComputerServiceFaultFault", Name="ServiceFault", Namespace="http://schemas.datacontract.org/2004/07/Valnonex.Empirum.Common.Wcf")]
        Valnonex.Empirum.Api.Service.V14SP1.BackupService.RecoverComputerResponse RecoverComputer(Valnonex.Empirum.Api.Service.V14SP1.BackupService.RecoverComputerRequest Request);
    }
}
