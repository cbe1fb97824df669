/*
 * Worker run by the attachment cleaner engine. Each activation delegates to a new
 * AttachmentCleanerService, and callers can also invoke RunCleaning directly through
 * IAttachmentCleaner.
 */
using System;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using Valnonex.Common;
using Valnonex.Engines;

namespace talnerex.ServiceManager.BizLogic.Engines.AttachmentCleaner
{
    public class AttachmentCleanerWorker : WorkerEngine<Valnonex.Engines.Contracts.DataContracts.DTO>, IAttachmentCleaner
    {
        private readonly ILog _logger = LogFactory.GetLog(typeof(AttachmentCleanerWorker));

        public override void Activate(Valnonex.Engines.Contracts.DataContracts.DTO activationParms)
        {
            try
            {
                RunCleaning();
            }
            catch (Exception ex)
            {
                _logger.Error("An exception occurred while performed cleaning of obsolete attachments. " + ex.Message, ex);
            }
        }

        public void RunCleaning()
        {
            AttachmentCleanerService service = new AttachmentCleanerService();
            service.RunCleaning();
        }
    }
}
