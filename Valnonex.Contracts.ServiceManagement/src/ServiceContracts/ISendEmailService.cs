/*
 * Declares sending email from a SendEmailInfo, looking up a template by Guid, sending a
 * knowledge-base article, and resending for object ids.
 */
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	public interface ISendEmailService
	{
		void SendEmail(SendEmailInfo data);

		EmailTemplateInfo GetEmailTemplate(Guid id);

		void SendKbArticle(KBArticleSendEmailInfo emailMessageInfo);
		void Resend(Guid[] objectIds);
	}
}
