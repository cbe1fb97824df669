/*
 * Reports which of three radio buttons the user checked (And, Or or Exact) as the search combine
 * type.
 */
using System;
using System.Web.UI.HtmlControls;

using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls
{
	/// <summary>
	/// Summary description for CombineSearchTypes
	/// </summary>
	public class CombineSearchTypes : BaseUserControl
	{
		protected HtmlInputRadioButton radioSearchAnd;
		protected HtmlInputRadioButton radioSearchOR;
		protected HtmlInputRadioButton radioSearchExact;
		protected HtmlTable mainTable;

		/// <summary>
		/// Returns user control main html table
		/// </summary>
		public override HtmlTable MainTableControl
		{
			get { return this.mainTable; }
		}

		/// <summary>
		/// Type
		/// </summary>
		public CombineType Type
		{
			get
			{
				// And is the result when no button is checked, and because the checks run in this
				// order it also wins if several are checked.
				CombineType type = CombineType.And;

				if (this.radioSearchAnd.Checked)
				{
					type = CombineType.And;
				}
				else if (this.radioSearchOR.Checked)
				{
					type = CombineType.Or;
				}
				else if (this.radioSearchExact.Checked)
				{
					type = CombineType.Exact;
				}

				return type;
			}
		}
	}
}
