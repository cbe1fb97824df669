/*
 * Wizard fill step that checks the booked services against service exclusions and asks the user to
 * confirm. FillData flattens the bookings and asks ICatalogOrderRestService which services exclude
 * each other or are excluded by installed ones. When any of these are new, it registers a browser
 * confirm that posts back and returns false. ProcessPostBack keeps the excluded services if the
 * user accepts. If the user refuses, it removes them and their dependencies from the wizard data
 * and from the grid selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Grids;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	class FillExcludedServicesRequest : FillRequestBase
	{
		/// <summary>
		/// Marks postbacks that come from the confirm dialog; a 1 or 0 follows it.
		/// </summary>
		private const string _postBackPrefix = "ExcludingServicesConfirmation_";

		private readonly BasicGrid _grid;

		public FillExcludedServicesRequest(Page page, AssignServicesInfo wizardData, BasicGrid grid)
			: base(page, wizardData)
		{
			_grid = grid;
		}

		protected override string PostBackPrefix
		{
			get { return _postBackPrefix; }
		}

		public override bool FillData(Guid? bookingID)
		{
			var data = WizardData;

			BookingTargetInfo[] bookings = data.Bookings
				.EnumerateBookingsRecursive()
				.Select(AssignServicesHelper.ConvertToBookingTargetInfo)
				.ToArray();

			// With no bookings, the service is not called and there is nothing to confirm.
			if (bookings.Length == 0)
				return true;

			Guid userId = data.Order.RecipientID;
			var res = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, DependentServiceResponse>(
				svc => svc.GetExcludedServices(bookings, userId, Guid.Empty)
			);

			var processedMutuallyExcluded = data.ProcessedMutuallyExcludedServices;
			var processedExcluded = data.ProccessedExcludedServices;
			// Mutually excluding pairs are matched by key, and services excluded by installed ones
			// by ExcludedServiceID. Entries already processed are therefore not asked about again.
			var toBeExcluded = res.DependentMutually
				.Where(info => !processedMutuallyExcluded.Contains(info.GetKey()))
				.ToArray();
			var alreadyExcluded = res.DependedByInstalled.Where(info => !processedExcluded.Contains(info.ExcludedServiceID)).ToArray();
			var sb = new StringBuilder();
			if (alreadyExcluded.Length > 0)
			{
				// Keeps one line per excluding service, taken from the first entry of each group.
				// The distinct excluded IDs are stored for ProcessPostBack to accept or remove.
				var excludingMessage = alreadyExcluded.GroupBy(info => info.ExcludingServiceID).Select(gr => gr.First());
				data.ServicesWhichAreExcluded.AddRange(alreadyExcluded.Select(info => info.ExcludedServiceID).Distinct());

				sb.AppendFormat(GetResourceString("ExcludingServicesConfirmationMessage"),
					string.Join("\\n", excludingMessage.Select(info => HttpUtility.JavaScriptStringEncode(info.FormatExcluding()))));
			}

			if (toBeExcluded.Length > 0)
			{
				// These keys are marked processed as soon as they are shown, whatever the answer.
				// The IDs excluded by installed services become processed only on acceptance.
				data.ProcessedMutuallyExcludedServices.AddRange(toBeExcluded.Select(FormatExtensions.GetKey));
				sb.AppendFormat(GetResourceString("MutuallyExcludingServicesConfirmationMessage"),
					string.Join("\\n", toBeExcluded.Select(info => HttpUtility.JavaScriptStringEncode(info.Format()))));
			}

			if (sb.Length > 0)
			{
				sb.Append(GetResourceString("ConfirmationMessageSuffix"));
				// The confirm result posts back with the prefix plus 1 or 0, which ProcessPostBack
				// reads. The service names are encoded for JavaScript, the resource texts are placed
				// inside single quotes as they are, and lines are joined with a literal \n for the
				// JavaScript.
				string script = string.Format("if (confirm('{0}')) {{ __doPostBack('__Page','{1}1');}} \r\n\t\t\t\t\t\t\t\t\t\t\t\telse {{ __doPostBack('__Page','{1}0'); }}", sb, _postBackPrefix);
				Page.ClientScript.RegisterStartupScript(GetType(), "ProcessConfirmation", script, true);
				// False reports that a confirmation is still pending.
				return false;
			}
			return true;
		}

		public override PostBackResult ProcessPostBack(string argument)
		{
			var data = WizardData;
			var parameters = ParsePostBackData(argument);
			// Any answer whose first parameter is not 1 counts as refusal, including a missing or
			// unparsable one.
			bool accepted = parameters.Length > 0 && parameters[0].ParseInt(0) == 1;
			var excludedServices = data.ServicesWhichAreExcluded;
			if (accepted)
			{
				data.ProccessedExcludedServices.AddRange(excludedServices);
				excludedServices.Clear();
			}
			else
			{
				// Loops over a copy, so the loop stays valid even if the list changes while
				// services are removed.
				var excluded = new List<Guid>(excludedServices);
				foreach (Guid serviceId in excluded)
				{
					// IDs accepted in an earlier answer are kept.
					if (!data.ProccessedExcludedServices.Contains(serviceId))
					{
						data.RemoveServiceAndDependencies(serviceId);
						_grid.SelectedRows.Remove(serviceId);
						//It is really strange action, but if we remove selection by this way, webgrid server side 
						//does not set their state correctly and this inconsistency leads to some error during service removing
						//iterate on ui grid and set selection correctly
						foreach (Infragistics.WebUI.UltraWebGrid.UltraGridRow row in _grid.Rows)
							if (((Guid)row.Cells.FromKey("ID").Value).Equals(serviceId))
								row.Cells.FromKey("Selected").Value = "false";
					}
				}
				excludedServices.Clear();
				// Setting RequiredDataFilled to false marks the wizard data as needing to be
				// filled again after the removal.
				data.RequiredDataFilled = false;
			}

			return new PostBackResult { IsSuccessful = accepted };
		}
	}
}
