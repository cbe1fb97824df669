/*
 * Page that hosts a report view. On first load it finds the object type and objects, either from a
 * task data context or from the TypeName and ObjId query values. It then gives the report name
 * from the request to the viewer and passes the first object as the ServiceID parameter.
 */
using System;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Reports;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.Portal.WebUI.Report
{
	public class Container : BaseWebForm
	{
		/// <summary>
		/// Empty means nothing has been resolved yet, and LoadDataContext returns true at once
		/// after the first resolution.
		/// </summary>
		private Guid _typeId = Guid.Empty;
		private Guid[] _objectIDs;
		protected ReportViewContainer ReportViewContainer;

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			// The report is only set up on the first request and only when the type and objects
			// could be found; postbacks skip this.
			if (!IsPostBack && this.LoadDataContext())
			{
				ReportViewContainer.TypeReportName = this.Page.Request["ReportName"];
				// Only the first selected object is passed to the report.
				ReportViewContainer.AdditionalParameters.Add("ServiceID", this._objectIDs[0]);
			}

			base.OnLoad(e);
		}

		private bool LoadDataContext()
		{
			if (_typeId == Guid.Empty)
			{
				// check DataContextId
				Guid dataContextId = ConvertHelper.ParseGuid(this.Request.QueryString[TaskManager.DataContextField], Guid.Empty);
				string typeName = this.Request.QueryString["TypeName"];
				Guid objectId = ConvertHelper.ParseGuid(this.Request.QueryString["ObjId"], Guid.Empty);

				// A data context ID takes precedence over the TypeName and ObjId query values.
				if (dataContextId != Guid.Empty)
				{
					GenericContext context = (GenericContext)TaskManager.Instance.GetContext(dataContextId);
					// The context is released right after it is fetched, and the first selected
					// type and all selected objects are read from it.
					TaskManager.Instance.ReleaseContext(dataContextId);

					_typeId = context.SelectedTypes[0];
					_objectIDs = context.SelectedObjects;
					return true;
				}

				if (!string.IsNullOrEmpty(typeName) && objectId != Guid.Empty)
				{
					_typeId = SPSDataEngineSchemaReader.TypeGetIDFromName(typeName);
					_objectIDs = new[] { objectId };

					return true;
				}

				// Without a data context or a complete pair of TypeName and ObjId, the report is
				// left unconfigured.
				return false;
			}

			return true;
		}
	}
}
