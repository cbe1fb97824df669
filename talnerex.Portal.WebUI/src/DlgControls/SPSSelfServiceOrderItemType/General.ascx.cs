/*
 * Looks up, on the first request only, the metadata value named DisplayExpression for the type of
 * the order form this object references, and uses it as the display expression of the order form
 * link. A view-state flag keeps the query from running again on postbacks, so later requests keep
 * whatever the link already holds.
 */
namespace talnerex.Portal.WebUI.DlgControls.SPSSelfServiceOrderItemType
{
	using System;
	using System.Data;

	using talnerex.Portal.Common.DataContracts;
	using talnerex.Portal.WebUI.DlgControls.Common;
	using talnerex.SPS.DataLayer;
	using talnerex.SPS.Utility;
	using talnerex.SPS.WebUI.Components.Controls.BoundControls;

	public class General : PortalPropertyDialogUserControlEx
	{
		protected SpsObjectGridEx SPSSelfServiceOrderItemClassBaseBookings11111;
		protected SpsTextBoxLink SPSSelfServiceOrderItemClassBaseOrderForm;

		#region Properties
		/// <summary>
		/// Reads true the first time because the getter stores true when nothing is saved yet; once
		/// OnLoad sets it to false, view state carries that value across postbacks.
		/// </summary>
		private bool IsPageFirstLoad
		{
			get
			{
				if (this.ViewState["IsPageFirstLoad"] == null)
				{
					this.ViewState["IsPageFirstLoad"] = true;
				}

				return (bool)this.ViewState["IsPageFirstLoad"];
			}

			set { this.ViewState["IsPageFirstLoad"] = value; }
		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			if (this.IsPageFirstLoad)
			{
				var fragmentRequest = new FragmentRequestBase(PortalConsts.ClassNameSPSSelfServiceOrderItemClassBase,
							    ColumnSelectOption.SpecifiedColumnsIncludeDefaultAndSecurityColumn,
							    "SUBQUERY([Schema-MetaInfo] as sot, sot.Value, sot.BelongsToType = base.OrderForm.TypeID and sot.Name = 'DisplayExpression') as OrderForm")
				{
					Where = $@"[Expression-ObjectID] = '{this.DataObject.ObjectID}'"
				};

				fragmentRequest.Load();

				// The filter matches this object's ID, so one row is expected; an empty result
				// makes Rows[0] throw.
				DataRow row = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows[0];

				string displayClass = DALHelper.ConvertTypeExpressionToClass(ConvertHelper.ParseString(row["OrderForm"], string.Empty));

				if (displayClass.Length > 0)
				{
					this.SPSSelfServiceOrderItemClassBaseOrderForm.DisplayExpression = displayClass;
				}

				this.IsPageFirstLoad = false;
			}
			base.OnLoad(e);
		}
	}
}
