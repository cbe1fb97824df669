/*
 * Makes the portal image selector read-only for articles whose ManagedBy parses to 50, with 0 as
 * the fallback, before the base load runs.
 */
using System;

using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.Utility;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	public class PortalDisplay : ServiceBaseUserControl
	{
		protected SPSImageSelector SPSArticleClassBaseSSPImagePath;

		protected override void OnLoad(EventArgs e)
		{
			bool isVirtual = ConvertHelper.ParseInt(DataObject["SPSArticleClassBase"]["ManagedBy"], 0) == 50;

			if(isVirtual)
			{
				SPSArticleClassBaseSSPImagePath.ReadOnly = true;
			}

			base.OnLoad(e);
		}
	}
}
