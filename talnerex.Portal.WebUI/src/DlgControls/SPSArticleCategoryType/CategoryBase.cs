/*
 * Attaches a CategoryCustomData hook to category property dialogs, so saving a category first
 * checks that it has a name and then empties the shared categories cache. The dialog controls in
 * this namespace inherit this registration through CategoryBase.OnLoad.
 */
using System;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.Portal.Client.Catalog;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.DlgControls.SPSArticleCategoryType
{
	public class CategoryBase : PropertyDialogUserControlEx
	{
		protected override void OnLoad(EventArgs e)
		{
			// Registration happens before base.OnLoad runs, and only when IsRegisterCustomData
			// returns true.
			if (IsRegisterCustomData())
			{
				RegisterCustomData(new CategoryCustomData());
			}

			base.OnLoad(e);
		}
	}

	[Serializable]
	public class CategoryCustomData : ICustomData
	{
		public void PreActions(ControlEventInfo eventInfo, SPSTransaction transaction)
		{
			switch (eventInfo.FireEvent)
			{
				case ControlEvent.DataSaved:
				case ControlEvent.DataSavedAndClose:

					// A DBNull name throws before the cache is cleared, so a rejected save leaves
					// the cache as it was.
					if (eventInfo.SpsObject["SPSArticleCategoryClassBase"]["Name"] is DBNull)
					{
						throw new Exception(GRM.GetString(typeof(CategoryCustomData), "Error.Name.Required"));
					}

					CategoriesCache.Instance.Clear();

					break;

				case ControlEvent.DataDeleted:
					break;
			}
		}

		public void PostActions(ControlEventInfo eventInfo, SPSTransaction transaction)
		{
			switch (eventInfo.FireEvent)
			{
				case ControlEvent.DataSaved:
					break;

				case ControlEvent.DataSavedAndClose:
					break;

				case ControlEvent.DataDeleted:
					break;
			}
		}

		public void OnRollback(ControlEventInfo eventInfo)
		{
		}

		public void OnCommit(ControlEventInfo eventInfo)
		{
		}
	}
}
