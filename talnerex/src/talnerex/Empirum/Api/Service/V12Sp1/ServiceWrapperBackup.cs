/*
 * Adds backup and easy-recovery calls to the sequence wrapper by keeping a second WCF client for
 * the backup service next to the inherited core client. The constructor builds that client on the
 * same binding and credential settings. Open and Close extend the base versions so that both
 * channels are opened and shut together. Each operation goes through the inherited GetResponse, so
 * it carries the shared session context. Image and recovery calls also check the response status
 * code, because a non-zero code can arrive as a normal reply rather than as a fault.
 */
using System.Collections.Generic;
using Valnonex.Empirum.Api;
using Valnonex.Empirum.Api.Service;
using Valnonex.Empirum.Api.Service.Backup;
using Valnonex.Resources;
using Logger = talnerex.SPS.Instrumentation.Logger;

namespace talnerex.Empirum.Api.Service.V12Sp1
{
    public class ServiceWrapperBackup : ServiceWrapperSequence, IServiceWrapperBackup
    {
        private BackupServiceClient _backupService;

        public ServiceWrapperBackup(ServiceConnectionInfo connectionInfo) : base(connectionInfo)
        {
            var address = connectionInfo.Protocol + "://" + connectionInfo.Host + ":" + connectionInfo.Port +
                          "/Services/Valnonex.BackupService/BackupService";
            _backupService = new BackupServiceClient(Binding, new System.ServiceModel.EndpointAddress(address));
            // Only enables Windows impersonation when service credentials are used; otherwise the
            // client's credentials are left as constructed.
            SetClientCredentials(_backupService.ClientCredentials);
        }

        public override void Open()
        {
            // The base Open runs first because it can rebuild the core client and the session
            // context that every request carries.
            base.Open();
            _backupService.Open();
        }

        public override void Close()
        {
            base.Close();

            if (_backupService != null)
            {
                // A faulted WCF channel cannot be closed gracefully, so it is aborted instead.
                if (_backupService.State != System.ServiceModel.CommunicationState.Faulted)
                    _backupService.Close();
                else
                    _backupService.Abort();
            }
        }

        public IList<ERTemplateStore> GetERTemplates(int currentRow)
        {
            // currentRow is passed where an ERTemplateRequest is expected, so it reaches the
            // service through that type's implicit conversion from int.
            var response = GetResponse<ERTemplateRequest, ERTemplateResponse>(_backupService.GetEasyRecoveryTemplates,
                currentRow, GRM.GetString(typeof(IServiceWrapperBackup), "FailedtoGetTemplates"));
            List<ERTemplateStore> templates = new List<ERTemplateStore>();

            // Each returned template is wrapped in an ERTemplateStore, so callers get a fresh list
            // rather than the response's own collection.
            foreach (var template in response.Templates)
            {
                templates.Add(new ERTemplateStore(template));
            }

            return templates;
        }

        public ERImage[] GetComputerBackupImages(int clientId)
        {
            var request = new ERImageRequest();
            request.ClientID = clientId;
            var response =
                GetResponse<ERImageRequest, ERImageResponse>(_backupService.GetEasyRecoveryImagesForClient, request,
                    GRM.GetString(typeof(IServiceWrapperBackup), "FailedtoGetImages"));

            // A reply that is not a fault but carries a non-zero StatusCode still fails, producing
            // a message such as "<FailedtoGetImages text>: <FaultReason>".
            if (response.StatusCode != 0)
                throw new EmpirumException(string.Format("{0}: {1}",
                    GRM.GetString(typeof(IServiceWrapperBackup), "FailedtoGetImages"), response.FaultReason));

            return response.Images;
        }

        public void RecoverComputer(int clientId, int imageId, string password)
        {
            var request = new RecoverComputerRequest();
            request.RecoverComputer = new RecoverClient();
            request.RecoverComputer.ClientID = clientId;
            request.RecoverComputer.ImageID = imageId;
            request.RecoverComputer.Password = password;
            var response =
                GetResponse<RecoverComputerRequest, RecoverComputerResponse>(_backupService.RecoverComputer, request,
                    GRM.GetString(typeof(IServiceWrapperBackup), "FailedtoRecoverComputer"));

            if (response.StatusCode != 0)
            {
                // The numeric status is logged separately because the exception text only carries
                // the fault reason.
                Logger.Error($"Status code is: {response.StatusCode}");
                throw new EmpirumException(string.Format("{0}: {1}",
                    GRM.GetString(typeof(IServiceWrapperBackup), "FailedtoRecoverComputer"), response.FaultReason));
            }
        }
    }
}
