using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	/// <summary>
	/// Not a ServiceContract, so it is used only in-process.
	/// </summary>
	public interface IEmailRobotService
	{
		/// <summary> Checks mailboxes and processes messages. </summary>
		Task CheckMailboxesAsync();

		/// <summary> Validates mailbox. </summary>
		/// <param name="validationInfo">Mailbox validation info.</param>
		/// <returns>Mailbox validation result.</returns>
		Task<MailBoxValidationResult> ValidateMailboxAsync(MailBoxValidationInfo validationInfo);

		/// <summary>Gets folder info - root and first level folders info..</summary>
		/// <param name="info">Mailbox validation info.</param>
		///  <returns>Root info.</returns>
		Task<FoldersInfo> GetFolderInfoAsync(MailBoxValidationInfo info);

		/// <summary>Gets mailbox info - subject, attachments etc.</summary>
		/// <param name="mailboxIndex">Index for multiple mailboxes (we have only one).</param>
		/// <returns>Mailbox info.</returns>
		Task<IReadOnlyList<MailBoxDisplayInfo>> GetMailboxInfoAsync(int mailboxIndex = 0);

		/// <summary>Gets messages from file and process them.</summary>
		/// <param name="fileName">Path to file with exported messages.</param>
		/// <param name="mailboxIndex">Index for multiple mailboxes (we have only one).</param>
		/// <param name="id">Mail id. If null check all emails.</param>
		/// <returns>Nohing - it is just platform crap-method contract.</returns>
		Task ImportMessageFromFileAsync(string fileName, int mailboxIndex = 0, string id = null);

		/// <summary>Exports processed emails to *.eml files in specified location for debug.</summary>
		/// <param name="info">Info about export.</param>
		/// <returns>Nothing - it is just platform crap-method contract.</returns>
		Task ExportEmailsAsync(ExportEmailsInfo info);
	}
}
