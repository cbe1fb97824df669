/*
 * Carries the grid HTML that RenderTransaction returns to the client; GridContent starts empty.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.History
{
	[Serializable]
	public class AjaxDetailsGridProperties
	{
		public string GridContent
		{
			get { return _GridContent; }
			set { _GridContent = value; }
		}
		protected string _GridContent = string.Empty;
	}
}
