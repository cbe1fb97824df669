/*
 * Common template fields inherited by the quick-call and task templates.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class TemplateInfo
    {
	    public string Name { get; set; }

	    public Guid Category { get; set; }

		public string Summary { get; set; }

		public string Description { get; set; }
		public string Solution { get; set; }

		public Guid RecipientID { get; set; }

		public Guid RecipientRole { get; set; }

		/// <summary>
		/// New instances start at -1 rather than 0.
		/// </summary>
		public int Priority { get; set; } = -1;
    }
}
