/*
 * Limits what the required-services and excluding-services grids can offer in their browse
 * dialogs. The current references are read in PreRender, and each grid gets a filter of conditions
 * joined by AND. Services already referenced are always left out, and only services with
 * UsedInTypeSPSArticleTypeService set can be chosen. The excluding filter also leaves out the
 * group's member articles when the object has them. The required filter leaves out the object
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.WebUI.DlgControls.ServiceCommon
{
	public class Requirements : ServiceBaseUserControl
	{
		#region protected control
		protected SpsObjectGridEx SPSArticleClassBaseRequiredServices;
		protected SpsObjectGridEx SPSArticleClassBaseExcludingServices;
		#endregion
		protected override void OnPreRender(EventArgs e)
		{
			// load RequiredServices or ExcludingServices from cache
			// because update them in events after loading them
			var requiredServices = DataObject.Related["SPSArticleClassBase", "RequiredServices"].GetRef();
			var excludingServices = DataObject.Related["SPSArticleClassBase", "ExcludingServices"].GetRef();
			SPSArticleClassBaseExcludingServices.BrowseWhereClause = BuildWhereClause(excludingServices, true);
			SPSArticleClassBaseRequiredServices.BrowseWhereClause = BuildWhereClause(requiredServices, false);
			base.OnPreRender(e);
		}

		/// <summary>
		/// For example, required services with two existing references give "[Expression-ObjectID]
		/// &lt;&gt; '&lt;this id&gt;' AND &lt;ID NOT IN the two&gt; AND
		/// UsedInTypeSPSArticleTypeService IS NOT NULL". Excluding services with no group rows and
		/// no references keep only the last condition.
		/// </summary>
		private string BuildWhereClause(ArrayList services, bool forExcludingServices)
		{
			var wherelist = new List<string>();

			if (forExcludingServices)
			{//only defined for ExcludingServices
				if (DataObject.ObjectDataSet.Tables.Contains("SPSArticleGroupClassArticle") && DataObject.GetFragmentCount("SPSArticleGroupClassArticle") > 0)
				{
					var idlist = new List<Guid>();
					for (int i = 0; i < DataObject.GetFragmentCount("SPSArticleGroupClassArticle"); i++)
					{
						var row = DataObject["SPSArticleGroupClassArticle", i];
						// Deleted member rows and rows whose Article isn't a Guid are skipped, so
						// they never restrict the list.
						if (row.RowState != DataRowState.Deleted)
						{
							if (row["Article"] is Guid)
							{
								idlist.Add((Guid)row["Article"]);
							}
						}
					}
					if (idlist.Count > 0)
					{
						wherelist.Add(AsqlHelper.BuildInCondition("ID NOT", idlist));
						// Also leaves out any candidate that is itself listed as an Article in a
						// group-article row owned by one of the collected IDs.
						wherelist.Add("NOT EXISTS(SUBQUERY(SPSArticleGroupClassArticle AS AG, AG.ID, AG.T(SPSArticleClassBase).ID "
						+ AsqlHelper.BuildInCondition("", idlist) + " AND AG.Article = base.ID))");
					}

				}
			}
			else
			{
				wherelist.Add(String.Format("[Expression-ObjectID] <> '{0}'", DataObject.ObjectID));
			}

			if (services.Count > 0)
			{
				wherelist.Add(AsqlHelper.BuildInCondition<Guid>("ID NOT", services));
			}
			wherelist.Add("UsedInTypeSPSArticleTypeService IS NOT NULL");
			return String.Join(" AND ", wherelist.ToArray());
		}
	}
}
