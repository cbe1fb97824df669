/*
 * Declares asynchronous start, per-message and finish steps. The per-message step takes a mailbox
 * configuration, a mail client and a message id, and yields an EmailProcessingResult.
 */
using System.Threading.Tasks;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using Clients.Mail.Contracts;
	using Clients.Mail.Persistence.Contracts;

	public interface IEmailRobotMessageProcessor
	{
		Task InitializeAsync();

		Task<EmailProcessingResult> ProcessMessageAsync(MailboxConfiguration config, IMailClient client, string id);

		Task FinalizeAsync();
	}
}
