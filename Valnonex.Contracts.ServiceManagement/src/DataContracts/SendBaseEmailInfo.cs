/*
 * Describes an email to send: To, CC and BCC recipient sets, each built from users, business
 * partners, contacts, roles and typed addresses, plus sender, subject, text, signature and
 * attachments. CC and BCC each have an IsActive flag, and a filled recipient set and its flag are
 * independent values.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class SendBaseEmailInfo
	{
		/// <summary>
		/// Gives instances built in code three empty recipient sets; DataContractSerializer skips
		/// constructors, so a received message without CC or BCC leaves that member null.
		/// </summary>
		public SendBaseEmailInfo()
		{
			To = new EmailReceptionKindInfo();
			CC = new EmailReceptionKindInfo();
			BCC = new EmailReceptionKindInfo();
		}

		[DataMember]
		public EmailReceptionKindInfo To { get; set; }

		[DataMember]
		public EmailReceptionKindInfo CC { get; set; }

		[DataMember]
		public bool IsActiveCC { get; set; }

		[DataMember]
		public EmailReceptionKindInfo BCC { get; set; }

		[DataMember]
		public bool IsActiveBCC { get; set; }

		[DataMember]
		[SchemaRelation(Type = SchemaRelationType.Instance, Name = "SVMEmailSignatureClassBase")]
		public Guid Signature { get; set; }

		[DataMember]
		[StringValidation(MaxLength = 500)]
        [Required]
		public string Subject { get; set; }

		[DataMember]
		[Required]
		public string SendersEmailAddress { get; set; }

		[DataMember]
		public string Text { get; set; }

		[DataMember]
		public Guid[] Attachments { get; set; }
	}

	/// <summary>
	/// One recipient set; its members are independent, so any mix of ids, roles and raw addresses
	/// may be filled and any array may be null.
	/// </summary>
	[DataContract]
	public class EmailReceptionKindInfo
	{
		[DataMember]
		[SchemaRelation(Type = SchemaRelationType.Instance, Name = "SPSUserClassBase")]
		public Guid[] Users { get; set; }

		[DataMember]
		[SchemaRelation(Type = SchemaRelationType.Instance, Name = "SPSSupplierClassBase")]
		public Guid[] BusinessPartners { get; set; }

		[DataMember]
		[SchemaRelation(Type = SchemaRelationType.Instance, Name = "SPSContactClassBase")]
		public Guid[] BusinessContacts { get; set; }

		[DataMember]
		[SchemaRelation(Type = SchemaRelationType.Instance, Name = "SPSScRoleClassBase")]
		public Guid[] Roles { get; set; }

		[DataMember]
		public string Emails { get; set; }
	}
}
