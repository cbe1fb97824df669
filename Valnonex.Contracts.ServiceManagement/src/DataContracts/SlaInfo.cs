/*
 * Plain holder, with no data contract attributes, for SLA item ids and a where expression.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	public class SlaInfo
	{
		public Guid TightestItem { get; set; }
		public Guid[] Items { get; set; }
		public string WhereExpression { get; set; }
	}
}
