/*
 * Validation outcome: a nullable IsValid, a message, and folder name lists for the folder and
 * move-to choices.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class MailBoxValidationResult
    {
        public bool? IsValid { get; set; }
        public string Message { get; set; }
        public string[] Folders { get; set; }
        public string[] MoveToFolders { get; set; }
        public string[] MoveToFoldersIgnored { get; set; }
    }
}
