/*
 * Adds quick-call fields to TemplateInfo and carries no data contract attributes.
 */
using System;
using System.ComponentModel;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	public class QuickCallTemplateInfo : TemplateInfo
    {
		/// <summary>
		/// The initializer is what makes new instances start at -1; the DefaultValue attribute only
		/// records that value.
		/// </summary>
		[DefaultValue(-1)]
		public int EntryBy { get; set; } = -1;

		[DefaultValue(-1)]
		public int Classification { get; set; } = -1;

		public int Impact { get; set; }

		public int Urgency { get; set; }

		public int ErrorType { get; set; }

		public Guid Asset { get; set; }

		public Guid Service { get; set; }

		public bool NotifyResponsible { get; set; }
    }
}
