/*
 * Lets the user pick which of the order recipient's service bookings to unassign from a search
 * grid, then adds the bookings the catalog service links to each pick. OnLoad sets the grid up
 * once, restores a selection that CollectPageData saved in ServiceRows, and handles the confirm
 * postback. ValidatePageData adds the selected rows to Bookings and calls
 * ProccessRequiredServices. That method fetches the linked bookings, loads details through
 * RecalculateBookings, and asks about one booking at a time through a browser confirm whose
 * postback comes back into OnLoad. ProccessedBookings carries the confirmed bookings across those
 * postbacks, and the grid's cell-update handler removes unticked bookings from the shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.Portal.WebUI.Wizards.UnassignServices
{
	public class SecondPage : WizardDataPageControl<UnassignServicesInfo>
	{
		/// <summary>
		/// ViewState key that holds the CheckRequiredServices flag across postbacks.
		/// </summary>
		private string _checkRequiredServicesViewStateKey = "CheckRequiredServices";

        public bool CheckRequiredServices
        {
            get
            {
                // Defaults to true while nothing is stored, so the dependency check runs until
                // something sets the flag to false.
                return (this.ViewState[_checkRequiredServicesViewStateKey] != null ? (bool)this.ViewState[_checkRequiredServicesViewStateKey] : true);
            }
            set
            {
                this.ViewState[_checkRequiredServicesViewStateKey] = value;
            }
        }

		protected SPS.WebUI.Components.Controls.Search.SearchPanelSelect searchPanelSelect;

		/// <summary>
		/// Order-type filter added to the grid's where clause. GetLookupGridWhereExpression skips
		/// it when it is null or empty, and it is virtual so a derived page can replace it.
		/// </summary>
		public virtual string AdditionalWhereExpression
		{
			get { return OrderHelper.GetAdditionalWhereForOrderType(SelfServiceOrderType.UnassignService); }
		}

		protected override void OnInit(EventArgs e)
		{
			// Unticking a row in the grid raises this batch event, which keeps Bookings and
			// ProccessedBookings in step with the grid.
			searchPanelSelect.BrowseSelect.LookupGrid.UpdateCellBatch += resultGrid_UpdateCellBatch;
			base.OnInit(e);
		}
		void resultGrid_UpdateCellBatch(object sender, CellEventArgs e)
		{
			// Only changes to the "Selected" column count. Any change clears RequiredDataFilled,
			// so the next ValidatePageData runs the dependency check again.
			if (e.Cell.Column != null && e.Cell.Column.Key == "Selected")
			{
				this.UserData.CustomData.RequiredDataFilled = false;
				// A null value becomes "false", so the ToString below cannot fail on null and the
				// row is treated as unticked.
				if (e.Cell.Value == null)
					e.Cell.Value = "false";
				if (string.Equals(e.Cell.Value.ToString(), "false", StringComparison.OrdinalIgnoreCase))
				{
					// Expects the row's Expression-ObjectID cell to hold the booking Guid.
					// Removing it from ProccessedBookings as well means an earlier confirmation
					// does not carry over if the row is ticked again.
					Guid bookingId = (Guid)e.Cell.Row.Cells.FromKey("Expression-ObjectID").Value;
					this.UserData.CustomData.Bookings.Remove(bookingId);
					if (this.UserData.CustomData.ProccessedBookings.Contains(bookingId))
					{
						this.UserData.CustomData.ProccessedBookings.Remove(bookingId);
					}
				}
			}
		}

		/// <summary>
		/// The order of steps matters. The columns must be rebuilt before
		/// UpdateColumnServiceNameDataExpession reads their infos, and the filters must be set
		/// before ReloadFragmentList loads the rows.
		/// </summary>
		private void InitLookupGrid()
		{
			Guid bookingClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceBookingClassBase");
			searchPanelSelect.ObjectClassID = bookingClassID;
			searchPanelSelect.GridLayoutID = GridLayoutManager.GetGridLayoutBaseIDDefaultByClassID(bookingClassID);

			searchPanelSelect.BrowseSelect.LookupGrid.ResetColumns();
			searchPanelSelect.BrowseSelect.LookupGrid.AddColumnsByGridLayout(searchPanelSelect.GridLayoutID);
			UpdateColumnServiceNameDataExpession();

			string[] wheres = GetLookupGridWhereExpression();
			// The browse control takes one joined string, for example "A AND B", while the search
			// panel keeps the parts as an array.
			searchPanelSelect.BrowseSelect.WhereClause = string.Join(" AND ", wheres.ToArray());
			searchPanelSelect.AdditionalWhereClause = wheres;

			searchPanelSelect.BrowseSelect.LookupGrid.ReloadFragmentList();
		}

		/// <summary>
		/// Returns one or two filters: the recipient's basic booking expression, then the
		/// order-type filter when it is not empty.
		/// </summary>
		private string[] GetLookupGridWhereExpression()
		{
			string basicExpression = OrderHelper.GetConsumersBasicServiceBookingWhereExpression(new Guid[] { UserData.CustomData.Order.RecipientID }, true);
			string additionalExpression = AdditionalWhereExpression;

			List<string> wheres = new List<string>();
			wheres.Add(basicExpression);

			if (!string.IsNullOrEmpty(additionalExpression))
			{
				wheres.Add(additionalExpression);
			}
			return wheres.ToArray();
		}

		/// <summary>
		/// Rewrites every column bound to "Service.Name" or "ServiceName". For example, a booking
		/// of "Mail" whose parent is "Office" shows as "Mail(X Office)", where X is the localized
		/// "PartOf" text. COALESCE takes the name from up to three parent levels, outermost first.
		/// When the combined text is null, ISNULL falls back to the plain Service.Name.
		/// </summary>
		private void UpdateColumnServiceNameDataExpession()
		{
			Hashtable bookingFieldInfos = searchPanelSelect.BrowseSelect.LookupGrid.FragmentGridColumnInfos;

			foreach (DictionaryEntry entry in bookingFieldInfos)
			{
				SPS.WebUI.Components.Controls.BoundControls.FragmentGridColumnInfo columnInfo = entry.Value as SPS.WebUI.Components.Controls.BoundControls.FragmentGridColumnInfo;

				if ((columnInfo != null) && (columnInfo.DataExpression != null))
				{
					if (columnInfo.DataExpression.Equals("Service.Name") || columnInfo.DataExpression.Equals("ServiceName"))
					{
						//Situation if we unassign main service - we have to show like this MainService(SubService)
						columnInfo.DataExpression = string.Format("ISNULL(Service.Name + '({0} ' + COALESCE(ParentBooking.ParentBooking.ParentBooking.Service.Name,ParentBooking.ParentBooking.Service.Name, ParentBooking.Service.Name) + ')', Service.Name)", GetPageString("PartOf"));
					}
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// Confirmations are cleared on every load except a confirmation postback, so each full
			// validation asks again about every booking. Confirmations given in a chain of confirm
			// postbacks are kept, and the one confirmed in this request is added below.
			if (Page.Request["__EVENTARGUMENT"] == null || !Page.Request["__EVENTARGUMENT"].StartsWith("RequiredServicesConfirmation_"))
				this.UserData.CustomData.ProccessedBookings.Clear();
			// Auto-loading is off on every request. Rows are loaded by InitLookupGrid's
			// ReloadFragmentList, which runs only while the search panel is not yet loaded.
			searchPanelSelect.BrowseSelect.LookupGrid.AutoLoad = false;
			if (!searchPanelSelect.IsControlLoaded)
			{
				InitLookupGrid();
				searchPanelSelect.EnableCreateNewObject = false;
			}
			// ServiceRows is filled by CollectPageData when the user leaves this page. On return
			// its entries go back into the grid selection, with keys parsed to Guid and Guid.Empty
			// as the default. The hashtable is then set to null so the restore happens only once.
			if (UserData.CustomData.ServiceRows != null)
			{
				foreach (object serviceId in UserData.CustomData.ServiceRows.Keys)
				{
					searchPanelSelect.BrowseSelect.SelectedObjects.Add(ConvertHelper.ParseGuid(serviceId, Guid.Empty), (SPS.WebUI.Components.Controls.SelectedObjectInfo)UserData.CustomData.ServiceRows[serviceId]);
				}
				UserData.CustomData.ServiceRows = null;
			}
			// The argument has the form "RequiredServicesConfirmation_<bookingId>", as posted by
			// the script from ProccessRequiredServices. The accepted booking is marked processed
			// and the check runs again to reach the next booking or finish.
			if (Page.Request["__EVENTARGUMENT"] != null && Page.Request["__EVENTARGUMENT"].StartsWith("RequiredServicesConfirmation_"))
			{
				string bookingId = Page.Request["__EVENTARGUMENT"].Replace("RequiredServicesConfirmation_", "");
				Guid bookingIdGuid = ConvertHelper.ParseGuid(bookingId);
				this.UserData.CustomData.ProccessedBookings.Add(bookingIdGuid);
				ProccessRequiredServices();
			}
			base.OnLoad(e);
		}

		public override void CollectPageData()
		{
			// Saves the grid selection for OnLoad to restore, then rebuilds ServiceNames from
			// Bookings.
			UserData.CustomData.ServiceRows = (Hashtable)searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows;
			InitServiceNames();
		}

		protected void InitServiceNames()
		{
			// Loads each booking in Bookings, sorted by ServiceName. ServiceNames is rebuilt keyed
			// by service ID, not booking ID. Rows with an empty ID or name are skipped, and two
			// bookings of the same service leave one entry holding the later row's name.
			FragmentRequestBase fragmentRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassName, ColumnSelectOption.External, "[Expression-ObjectID], Service, ServiceName");
			fragmentRequest.Where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", UserData.CustomData.Bookings.Keys.ToList<Guid>());
			fragmentRequest.AddExtension(new FragmentRequestExtensionOrdered(startFrom: 0, pageSize: 0, orderBy: new[] { "ServiceName", "ASC" }));
			fragmentRequest.Load();

			UserData.CustomData.ServiceNames.Clear();
			foreach (DataRow row in fragmentRequest.DataSet.Tables[0].Rows)
			{
				Guid serviceId = ConvertHelper.ParseGuid(row["Service"], Guid.Empty);
				string serviceName = ConvertHelper.ParseString(row["ServiceName"], string.Empty);

				if (serviceId != Guid.Empty && !string.IsNullOrEmpty(serviceName))
				{
					UserData.CustomData.ServiceNames[serviceId] = serviceName;
				}
			}
		}

		public override bool ValidatePageData()
		{
			// With nothing selected, an alert is shown and the wizard stays on this page.
			if (searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows.Count == 0)
			{
				RegisterStartupAlert(GRM.GetString(typeof(SecondPage), "Error.InputTitle"), GRM.GetString(typeof(SecondPage), "Error.Services"));
				return false;
			}

			// Each selected booking gets an entry with an empty dependent list. Existing entries
			// keep their lists, and entries for bookings no longer selected stay until the grid
			// handler removes them.
			foreach (SPS.WebUI.Components.Controls.SelectedObjectInfo selectedObject in searchPanelSelect.BrowseSelect.LookupGrid.SelectedRows.Values)
			{
				if (!UserData.CustomData.Bookings.ContainsKey(selectedObject.ObjectID))
				{
					UserData.CustomData.Bookings.Add(selectedObject.ObjectID, new List<Guid>());
				}
			}

			// Skipped when the check is off or already finished since the last selection change.
			if (CheckRequiredServices && !UserData.CustomData.RequiredDataFilled)
			{
				if (!ProccessRequiredServices())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false while a confirmation is still pending. Only one confirm script is
		/// registered per request, under the "ProcessConfirmation" key.
		/// </summary>
		private bool ProccessRequiredServices()
		{
			List<Guid> ids = UserData.CustomData.Bookings.Keys.ToList();
			// The result maps a booking ID to the booking IDs the service links to it. Each linked
			// ID is added once to that booking's list in Bookings.
			var reqServices = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Dictionary<Guid, List<Guid>>>(svc => svc.GetBookingsWhereCurrentIsRequired(new RelatedBookingsRequestInfo { BookingIds = ids.ToArray(), UserId = UserData.CustomData.Order.RecipientID }));
			foreach (KeyValuePair<Guid, List<Guid>> reqService in reqServices)
			{
				foreach (Guid requiredId in reqService.Value)
				{
					if (!UserData.CustomData.Bookings[reqService.Key].Contains(requiredId))
					{
						UserData.CustomData.Bookings[reqService.Key].Add(requiredId);
					}
					// ids also records which IDs are already known, so a linked booking that is
					// already in the selection is not added to RequiredServices.
					if (!ids.Contains(requiredId))
					{
						ids.Add(requiredId);
						if (!UserData.CustomData.RequiredServices.Contains(requiredId))
							UserData.CustomData.RequiredServices.Add(requiredId);
					}
				}
			}
			// Example: with A selected and a reply of A→[B], ids becomes [A, B] and
			// AllServiceBookings holds details for both.
			UserData.CustomData.AllServiceBookings = RecalculateBookings(ids.ToArray());
			foreach (KeyValuePair<Guid, List<Guid>> bookings in UserData.CustomData.Bookings)
			{
				// For each booking not yet processed, collects the service names of its linked
				// bookings that are not themselves in Bookings. A booking with no such names is
				// marked processed without a prompt.
				if (!UserData.CustomData.ProccessedBookings.Contains(bookings.Key))
				{
					if (bookings.Value.Count > 0)
					{
						string depMessage = string.Empty;
						foreach (var item in bookings.Value)
						{
							if (depMessage.Length > 0)
							{
								// The separator is the JavaScript escape "\n", so each name
								// appears on its own line in the confirm dialog.
								depMessage = depMessage + @"\n ";
							}
							if (!UserData.CustomData.Bookings.ContainsKey(item))
							{
								depMessage = depMessage + UserData.CustomData.AllServiceBookings[item].ServiceName;
							}
						}
						if (depMessage.Length > 0)
						{
							// The message gets {0} as the booking's service name and {1} as the
							// list of linked names, and is HTML-encoded before it goes into the
							// confirm call.
							string Message = GetPageString("RequiredServicesConfirmationMessage");
							string script = string.Format(@"
						if (confirm('{0}')) 
						{{ __doPostBack('__Page','RequiredServicesConfirmation_{1}');}}",
							   HtmlEncoder.HtmlEncode(
								   string.Format(Message, UserData.CustomData.AllServiceBookings[bookings.Key].ServiceName,
								   depMessage)), bookings.Key);

							// Returning false keeps the wizard on this page. If the user confirms,
							// the posted argument leads back into OnLoad.
							Page.ClientScript.RegisterStartupScript(GetType(), "ProcessConfirmation", script, true);
							return false;
						}
					}
					UserData.CustomData.ProccessedBookings.Add(bookings.Key);
				}
			}
			// Reached only when every booking is processed. It records Next as the wizard button
			// command, marks the check done and validates the page again.
			Wizard.buttonCommand = SPS.WebUI.Components.Controls.Wizards.WizardControl.ButtonCommand.Next;
			UserData.CustomData.RequiredDataFilled = true;
			Page.Validate();
			return true;
		}

		/// <summary>
		/// Returns service details keyed by booking ID. The uninstallation columns fill the
		/// installation-named properties: UninstallationCharge goes to ChargeType and
		/// AmountUninstallation goes to AmountInstallation. Quantity is always 1.
		/// </summary>
		private static Dictionary<Guid, ServiceInfoDetail> RecalculateBookings(Guid[] bookingIds)
		{
			Dictionary<Guid, ServiceInfoDetail> results = new Dictionary<Guid, ServiceInfoDetail>();
			FragmentRequestBase fragmentRequest = new FragmentRequestBase("SVCServiceBookingClassBase", ColumnSelectOption.External,
				@"[Expression-ObjectID], Service, Service.UninstallationCharge as Charge, Service.AmountUninstallation as AdditionaAmount,
				Service.AdditionalUninstallationService.Amount As AdditionalServiceAmount,
				Service.AdditionalUninstallationCharge As AdditionalCharge, Service.SSPName as Name,
				Service.Amount as Amount, Service.ArticleID as ArticleID, Service.PaymentMethod as Payment,
				Service.PaymentMethod.DisplayString as PaymentMethod, Service.PaymentCycle as Cycle,
				Service.PaymentCycle.DisplayString as PaymentCycle");

			fragmentRequest.Where = AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingIds);
			fragmentRequest.Load();

			// Rows are read from the table named by SelectTableName, not from table index 0 as in
			// InitServiceNames.
			DataRowCollection fragments = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName].Rows;

			foreach (DataRow datarow in fragments)
			{
				Guid documentId = ConvertHelper.ParseGuid(datarow["Expression-ObjectID"], Guid.Empty);
				ServiceInfoDetail info = new ServiceInfoDetail();
				info.ID = ConvertHelper.ParseGuid(datarow["Service"], Guid.Empty);
				info.ServiceName = ConvertHelper.ParseString(datarow["Name"], string.Empty);
				info.Price = ConvertHelper.ParseDecimal(datarow["Amount"], decimal.Zero);
				info.Quantity = 1;
				info.AdditionalInstallationCharge = ConvertHelper.ParseDecimal(datarow["AdditionalCharge"], decimal.Zero);
				info.AdditionalServiceAmount = ConvertHelper.ParseDecimal(datarow["AdditionalServiceAmount"], decimal.Zero);
				info.AmountInstallation = ConvertHelper.ParseInt(datarow["AdditionaAmount"], 0);
				// Enum.Parse accepts either a member name or a number in its string form, and
				// throws when the text matches neither.
				info.ChargeType = (InstallationCharge)Enum.Parse(typeof(InstallationCharge), datarow["Charge"].ToString());
				PaymentMethod method = (PaymentMethod)Enum.Parse(typeof(PaymentMethod), datarow["Payment"].ToString());
				PaymentCycle cycle = (PaymentCycle)ConvertHelper.ParseInt(datarow["Cycle"], 0);
				string paymentMethod = ConvertHelper.ParseString(datarow["PaymentMethod"], string.Empty);
				string paymentCycle = ConvertHelper.ParseString(datarow["PaymentCycle"], string.Empty);
				info.PaymentMethod = method;
				info.PaymentCycle = cycle;
				// Example: a credit card payment reads "<method>, <cycle>" using display strings,
				// while any other method shows only its display string.
				if (method == PaymentMethod.CreditCard)
				{
					info.Payment = string.Format("{0}, {1}", paymentMethod, paymentCycle);
				}
				else
				{
					info.Payment = string.Format("{0}", paymentMethod);
				}
				info.ServiceID = ConvertHelper.ParseString(datarow["ArticleID"], string.Empty);
				results.Add(documentId, info);
			}

			return results;
		}
	}
}
