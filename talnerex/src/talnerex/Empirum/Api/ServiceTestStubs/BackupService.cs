/*
 * Test stub for the backup service: a template request echoes back a row count one below MaxRows,
 * and image and recovery requests return null.
 */
namespace talnerex.Empirum.Api.ServiceTestStubs
{
    using Valnonex.Empirum.Api.Service.Backup;

    public class BackupService : IBackupService {
		public BackupService() {
		}

		public ERTemplateResponse GetEasyRecoveryTemplates(ERTemplateRequest Request) {
			ERTemplateResponse responseEntry = new ERTemplateResponse();
			// For example, MaxRows 10 yields FetchedRows 9, and MaxRows 0 yields -1.
			responseEntry.FetchedRows = Request.MaxRows - 1;
			return responseEntry;
		}

		public ERImageResponse GetEasyRecoveryImagesForClient(ERImageRequest Request) {
			return null;
		}

		public RecoverComputerResponse RecoverComputer(RecoverComputerRequest Request) {
			return null;
		}
	}
}
