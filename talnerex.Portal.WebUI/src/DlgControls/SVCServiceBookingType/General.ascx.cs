/*
 * Fills the booking's general tab from one query that runs on every load, postbacks included.
 * Subqueries fetch the DisplayExpression metadata of the service form's and the instance's types.
 * They also fetch the ID of a child booking flagged as additional installation service, the
 * display name of the target's type, and the service of the target booking. The results set the
 * link display expressions, choose between showing a target service or a target type label, and
 * point the additional service link.
 */
namespace talnerex.Portal.WebUI.DlgControls.SVCServiceBookingType
{
	using System;
	using System.Data;

	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.Dialogs;
	using talnerex.SPS.DataLayer;
	using talnerex.Portal.Common.DataContracts;

	public class General : PropertyDialogUserControlEx
	{
		protected System.Web.UI.WebControls.TextBox TargetType;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsTextBoxLink SVCServiceBookingClassBaseServiceForm1;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsTextBoxLink SVCServiceBookingClassBaseInstance1;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.SpsTextBoxLink SVCServiceBookingClassBaseTarget;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink AdditionalServiceTBL;
		protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink ServiceTargetTBL;

		protected override void OnLoad(System.EventArgs e)
		{
			// Create First request with relevant information.
			var svcServiceBookingFragmentRequest = new FragmentRequestBase(PortalConsts.ClassNameSVCServiceBookingClassBase, ColumnSelectOption.SpecifiedColumnsIncludeDefaultAndSecurityColumn,
							    @"SUBQUERY([Schema-MetaInfo] as sot, sot.Value,
										sot.BelongsToType = COALESCE(base.ServiceForm.TypeID, base.SimpleServiceForm.TypeID)  and sot.Name = 'DisplayExpression') as ServiceForm,
							    SUBQUERY([Schema-MetaInfo] as sot, sot.Value, sot.BelongsToType = base.Instance.TypeID and sot.Name = 'DisplayExpression') as Instance,
							    SUBQUERY(SVCServiceBookingClassBase as addBook, addBook.ID, addBook.ParentBooking = base.ID and addBook.AdditionalInstallationService = 1) as AdditionalServiceID,
							    SUBQUERY(BasicSchemaObjectType as sot, sot.DisplayName, sot.id = base.Target.T(SPSCommonClassBase).TypeID) as TargetType,
							    SUBQUERY(SVCServiceBookingClassBase AS TB, TB.Service, TB.ID = base.TargetBookingId) as TargetServiceID")
							    {
								    Where = $@"[Expression-ObjectID] = '{this.DataObject.ObjectID}'"
							    };
			svcServiceBookingFragmentRequest.Load();

			// Rows[0] assumes the booking exists; an empty result throws.
			DataRow dataRow = svcServiceBookingFragmentRequest.DataSet
										      .Tables[svcServiceBookingFragmentRequest.SelectTableName].Rows[0];

			// COALESCE takes the ServiceForm type when present and otherwise the SimpleServiceForm
			// type, so either kind of form gets its display expression. An empty class name leaves
			// the link's existing display expression in place.
			string serviceBookingClassName = DALHelper.ConvertTypeExpressionToClass(ConvertHelper.ParseString(dataRow["ServiceForm"], string.Empty));

			if (serviceBookingClassName.Length > 0)
			{
				this.SVCServiceBookingClassBaseServiceForm1.DisplayExpression = serviceBookingClassName;
			}

			string instanceClassName = DALHelper.ConvertTypeExpressionToClass(ConvertHelper.ParseString(dataRow["Instance"], string.Empty));

			if (instanceClassName.Length > 0)
			{
				this.SVCServiceBookingClassBaseInstance1.DisplayExpression = instanceClassName;
			}

			// show Service as booking target, if it is specified
			var isTargetService = dataRow.Field<Guid?>("TargetServiceID");

			// Field<Guid?> turns DBNull into null, so no target booking, or one without a service,
			// falls to the else branch. With a service, the generic target link is hidden and
			// ServiceTargetTBL shows that service instead.
			if (isTargetService.HasValue && isTargetService.Value != Guid.Empty)
			{
				this.TargetType.Text = this.GetPageString("Service");
				this.SVCServiceBookingClassBaseTarget.Visible = false;
				this.ServiceTargetTBL.Visible = true;

				this.ServiceTargetTBL.ReferencedFragmentID = isTargetService.Value;
			}
			else // show type of target
			{
				// Only the label text changes here; neither target link's visibility is touched.
				this.TargetType.Text = ConvertHelper.ParseString(dataRow["TargetType"], string.Empty);
			}

			// AdditionalService
			this.AdditionalServiceTBL.ReferencedFragmentID = ConvertHelper.ParseGuid(dataRow["AdditionalServiceID"], Guid.Empty);

			base.OnLoad(e);
		}
	}
}
