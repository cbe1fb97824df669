using Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets;
using System;
using System.ComponentModel;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	/// <summary>
	/// TypeId is a single type, while TypesId and States are strings.
	/// </summary>
	public class TicketSearchRequest: FullTextSearchRequest
	{
		public virtual Guid TypeId { get; set; }

		public string TypesId { get; set; }

		public string States { get; set; }

		public string TicketNumber { get; set; }

		public string Subject { get; set; }

		public string CategoryName { get; set; }

		public Guid AssetId { get; set; }

		public Guid ServiceId { get; set; }

		/// <summary>
		/// DefaultValue(-1) is metadata only. Nothing here sets it, so a new instance holds 0.
		/// </summary>
		[DefaultValue(-1)]
		public int Reason { get; set; }

		[DefaultValue(-1)]
		public int State { get; set; }

		/// <summary>
		/// Affects what the search includes; the flag name states the condition.
		/// </summary>
		public bool SkipWithProfile { get; set; }

		/// <summary>
		/// Gets selected attributes of the initiator user (the initial user entry of the incident)
		/// </summary>
		public string InitiatorName { get; set; }

		/// <summary>
		/// Gets selected attributes of the recipient user (the responsible person)
		/// </summary>
		public string RecipientName { get; set; }

		/// <summary>
		/// Gets selected attributes of the recipient role (the responsible role)
		/// </summary>
		public string RecipientRoleName { get; set; }

	    /// <summary>
	    /// Allows searching by the name of an attached file.
	    /// </summary>
	    public string AttachmentName { get; set; }

        /// <summary>
        /// Gets the current user id the search is executed for.
        /// This is required when using <see cref="OnlyRelatedToCurrentUser"/>.
        /// </summary>
        public Guid CurrentUserId { get; set; }

		/// <summary>
		/// Indicates whether to only perform search on tickets which are somehow related to the user (<see cref="CurrentUserId"/>)
		/// </summary>
		public bool OnlyRelatedToCurrentUser { get; set; }
	}

	/// <summary>
	/// ArchivingEnabled and TicketClassName are virtual, so subclasses can supply them.
	/// </summary>
	public class TicketSearchResult
	{
		public TicketSearchResultItem[] Tickets { get; set; }
		
		public virtual string TicketClassName { get; set; }

		public virtual bool ArchivingEnabled { get; set; }
	}
}
