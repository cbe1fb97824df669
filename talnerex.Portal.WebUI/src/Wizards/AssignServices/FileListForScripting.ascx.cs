/*
 * Runs the steps of the assign-services wizard that may need the user's input before bookings are
 * complete: required services, an order form, per-service custom forms and service sets. Each
 * request shares the Page and the AssignServicesInfo wizard data through FillRequestBase. FillData
 * either finds nothing pending and returns true, or registers one client startup script that asks
 * the user and returns false. That script posts back a '|'-separated argument starting with the
 * request's prefix, which IsPostBackRequest matches and ProcessPostBack parses to update the
 * wizard data. Sets of processed IDs kept in the wizard data let a later FillData call skip what
 * was already handled and go on to the next item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.Portal.Client.Common;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	/// <summary>
	/// Asks the user, one dependent service at a time, whether to add the services it requires, and
	/// books those the user accepts.
	/// </summary>
	internal class FillRequiredServicesRequest : FillRequestBase
	{
		private const string _postBackPrefix = "RequiredServicesConfirmation_";

		public FillRequiredServicesRequest(Page page, AssignServicesInfo wizardData)
			: base(page, wizardData)
		{
		}

		protected override string PostBackPrefix
		{
			get { return _postBackPrefix; }
		}

		/// <summary>
		/// Dependencies are cached in RequiredServiceInfos by hash key, so repeated calls never add
		/// the same entry twice. Only the first unprocessed group is prompted, and the method
		/// returns false at once. Only when every group has been processed does it recalculate
		/// services and return true.
		/// </summary>
		public override bool FillData(Guid? bookingID)
		{
			AssignServicesInfo wizardData = WizardData;
			IDictionary<int, MutualServicesInfo> requiredServiceInfos = wizardData.RequiredServiceInfos;

			// Bookings already prompted for, or added as required services themselves, are left
			// out of the query so they are not checked again.
			BookingTargetInfo[] bookings =
				AssignServicesHelper.EnumerateBookingsRecursive(wizardData.Bookings)
					.Where(b => !wizardData.ProccessedServicesWithRequired.Contains(b.ServiceID) && !wizardData.RequiredServices.Contains(b.ServiceID))
					.Select(AssignServicesHelper.ConvertToBookingTargetInfo)
					.ToArray();

			// With nothing to check, the service call is skipped, but the groups below are still
			// built from the infos cached by earlier calls.
			if (bookings.Length != 0)
			{
				Guid userID = wizardData.Order.RecipientID;
				var requiredServices = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, DependentServiceResponse>(
					svc => svc.GetRequiredServices(bookings, userID, Guid.Empty));
				foreach (MutualServicesInfo info in requiredServices.DependentMutually)
				{
					int hashKey = info.GetHashKey();
					if (!requiredServiceInfos.ContainsKey(hashKey))
					{
						requiredServiceInfos.Add(hashKey, info);
					}
				}
			}

			// Grouped by the service that needs others. The name comes from the group's first
			// entry, with a (target display name, required service ID, required service name)
			// tuple for each entry.
			Dictionary<Guid, Tuple<string, IEnumerable<Tuple<string, Guid, string>>>> requeredServiceInfosGroups =
				requiredServiceInfos.Values.GroupBy(info => info.ExcludingServiceID)
					.ToDictionary(gr => gr.Key,
						gr => Tuple.Create(gr.First().ExcludingServiceName,
							gr.Select(mi => Tuple.Create(mi.TargetDisplayName, mi.ExcludedServiceID, mi.ExcludedServiceName))));

			foreach (Guid serviceID in requeredServiceInfosGroups.Keys)
			{
				if (!wizardData.ProccessedServicesWithRequired.Contains(serviceID))
				{
					Tuple<string, IEnumerable<Tuple<string, Guid, string>>> mesInfo = requeredServiceInfosGroups[serviceID];
					// Required services already booked are dropped, so the message lists only the
					// missing ones.
					var missedServiceRecords = mesInfo.Item2.Where(t => !wizardData.RequiredServices.Contains(t.Item2));
					// For example, a name "A" with target "T" gives "A (T)", and an empty target
					// gives just "A". The literal backslash-n joiner becomes a line break inside
					// the JavaScript string.
					string missedServices = string.Join(@"\n", missedServiceRecords.Select(t => string.Format(string.IsNullOrEmpty(t.Item1) ? "{0}" : "{0} ({1})", HttpUtility.JavaScriptStringEncode(t.Item3), HttpUtility.JavaScriptStringEncode(t.Item1))));
					string message = GetResourceString("RequiredServicesConfirmationMessage");

					// Either answer posts prefix + serviceID + "|1" or "|0", so ProcessPostBack
					// learns which group was answered.
					Page.ClientScript.RegisterStartupScript(GetType(), "ProcessConfirmation", string.Format(
						@"
													if (confirm('{0}')) {{ __doPostBack('__Page','{2}{1}|1');}} 
													else {{ __doPostBack('__Page','{2}{1}|0'); }}", string.Format(message, HttpUtility.JavaScriptStringEncode(mesInfo.Item1), missedServices),
						serviceID,
						_postBackPrefix), true);
					return false;
				}
			}

			AssignServicesHelper.RecalculateServices(wizardData);
			return true;
		}

		/// <summary>
		/// The first field is the service ID and the second is 1 for yes. The service is marked
		/// processed whatever the answer, so it is not asked about again. On yes, each missing
		/// required service is booked and added to RequiredServices, which also drops it from later
		/// queries and messages.
		/// </summary>
		public override PostBackResult ProcessPostBack(string argument)
		{
			string[] data = ParsePostBackData(argument);
			// A missing or non-1 second field counts as declined.
			bool confirmed = (data.Length > 1) && ConvertHelper.ParseInt(data[1]) == 1;
			Guid confirmedServiceID = data.Length != 0 ? ConvertHelper.ParseGuid(data[0]) : Guid.Empty;

			AssignServicesInfo wizardData = WizardData;

			if (confirmedServiceID != Guid.Empty)
			{
				wizardData.ProccessedServicesWithRequired.Add(confirmedServiceID);
			}

			if (confirmed)
			{
				IDictionary<int, MutualServicesInfo> requiredServices = wizardData.RequiredServiceInfos;
				HashSet<Guid> requiredServiceIDs = wizardData.RequiredServices;

				//Обработка зависимых услуг, на которые было дано согласие
				foreach (MutualServicesInfo mutualServiceInfo in requiredServices.Values.Where(i => i.ExcludingServiceID == confirmedServiceID))
				{
					if (!requiredServiceIDs.Contains(mutualServiceInfo.ExcludedServiceID))
					{
						// The new booking targets the same target as the dependency entry and is
						// flagged as an additional installation.
						var bookingInfo = AssignServicesHelper.CreateServiceBokingInfo(mutualServiceInfo.ExcludedServiceID, wizardData.SelectedCatalogID);
						bookingInfo.TargetID = mutualServiceInfo.TargetID;
						bookingInfo.AdditionalInstallationService = true;
						wizardData.Bookings.Add(bookingInfo);
						requiredServiceIDs.Add(mutualServiceInfo.ExcludedServiceID);
					}
				}
			}
			return new PostBackResult { IsSuccessful = confirmed };
		}


	}

	/// <summary>
	/// Makes sure the order has an order form when the configuration defines an order-form object
	/// type.
	/// </summary>
	internal sealed class FillOrderFormRequest : FillRequestBase
	{
		private readonly Guid _orderFormTypeID;
		private const string _postbackPrefix = "OrderCustomForm_";

		public FillOrderFormRequest(Page page, AssignServicesInfo wizardData)
			: base(page, wizardData)
		{
			// The type ID is read once at construction. Guid.Empty turns this step off.
			var objectTypeConfig = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration;
			_orderFormTypeID = objectTypeConfig.OrderSpecificObjectTypeID;
		}

		protected override string PostBackPrefix
		{
			get { return _postbackPrefix; }
		}

		public override bool FillData(Guid? bookingID)
		{
			// Prompts only when a type is configured and the order has no form yet.
			if (_orderFormTypeID != Guid.Empty && WizardData.Order.OrderFormID == Guid.Empty)
			{
				string message = GetResourceString("CustomOrderFormConfirmationMessage");

				// On confirm, a property dialog creates an object of that type, and its first
				// returned value is posted after the prefix. Declining, or a dialog that returns
				// nothing, posts nothing.
				Page.ClientScript.RegisterStartupScript(GetType(), "CustomFormConfirmation", string.Format(
					@"
						if (confirm('{0}')) 
						{{
							var response = OpenStdDialog(
													'Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx',
													'Action=Create&ReturnValueExt=false&ObjectTypeID={1}',
													'', '1078', '618', 1, '', 0
												);
							response && __doPostBack('__Page','{2}' + response[0]);
						}}", message, _orderFormTypeID, _postbackPrefix), true);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The posted value is the created object's ID. The order form ID is read from its
		/// "RelatedSPSCommonClassBase.ID" value, and the result is successful only when both are
		/// non-empty.
		/// </summary>
		public override PostBackResult ProcessPostBack(string argument)
		{
			string[] postBackData = ParsePostBackData(argument);
			if (postBackData != null && postBackData.Length != 0)
			{
				Guid customFormId = ConvertHelper.ParseGuid(postBackData[0], Guid.Empty);
				if (customFormId != Guid.Empty)
				{
					Guid orderFormID = ConvertHelper.ParseGuid(ObjectReader.GetValue(_orderFormTypeID, customFormId, "RelatedSPSCommonClassBase.ID"));
					if (orderFormID != Guid.Empty)
					{
						WizardData.Order.OrderFormID = orderFormID;
						return new PostBackResult { IsSuccessful = true };
					}
				}
			}

			return new PostBackResult { IsSuccessful = false };
		}
	}

	/// <summary>
	/// Holds the page and wizard data shared by every request, plus postback parsing, resource
	/// lookup and recursive booking search.
	/// </summary>
	internal abstract class FillRequestBase
	{
		protected readonly Page Page;
		protected readonly AssignServicesInfo WizardData;

		protected FillRequestBase(Page page, AssignServicesInfo wizardData)
		{
			Page = page;
			WizardData = wizardData;
		}

		protected abstract string PostBackPrefix { get; }

		public bool FillData()
		{
			return FillData(null);
		}

		public abstract bool FillData(Guid? bookingID);

		public abstract PostBackResult ProcessPostBack(string argument);

		/// <summary>
		/// Matched case-insensitively. Null never matches.
		/// </summary>
		public bool IsPostBackRequest(string argument)
		{
			return argument != null && argument.StartsWith(PostBackPrefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// For example, "RequiredServicesConfirmation_X|1" gives ["X", "1"].
		/// </summary>
		protected string[] ParsePostBackData(string argument)
		{
			return ParsePrefixedData(argument, PostBackPrefix);
		}

		protected string GetResourceString(string key)
		{
			return GRM.GetString(GetType(), key);
		}

		protected string GetResourceString(string key, params object[] args)
		{
			return GRM.GetFormat(GetResourceString(key), args);
		}

		protected static ServiceBookingInfo GetBookingRecursive(IEnumerable<ServiceBookingInfo> bookings, Guid fragmentID)
		{
			return GetBookingRecursive(bookings, b => b.FragmentID == fragmentID);
		}

		/// <summary>
		/// Depth-first and pre-order: a node is tested before its children, and the first match
		/// wins. Returns null when nothing matches, and a null ChildServices is treated as having
		/// no children.
		/// </summary>
		protected static ServiceBookingInfo GetBookingRecursive(IEnumerable<ServiceBookingInfo> bookings, Predicate<ServiceBookingInfo> predicate)
		{
			foreach (ServiceBookingInfo bookingInfo in bookings)
			{
				if (predicate(bookingInfo))
				{
					return bookingInfo;
				}

				if (bookingInfo.ChildServices != null)
				{
					ServiceBookingInfo foundBooking = GetBookingRecursive(bookingInfo.ChildServices, predicate);
					if (foundBooking != null)
					{
						return foundBooking;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Callers must pass data that starts with the prefix. Only the prefix's length is cut off,
		/// and its text is not compared.
		/// </summary>
		protected static string[] ParsePrefixedData(string data, string prefix)
		{
			return data.Substring(prefix.Length).Split('|');
		}
	}
	/// <summary>
	/// BookingID is set by the custom-form and service-set requests. The other requests leave it as
	/// Guid.Empty.
	/// </summary>
	internal sealed class PostBackResult
	{
		public Guid BookingID { get; set; }
		public bool IsSuccessful { get; set; }
	}

    /// <summary>
    /// Works in two round trips. The first confirm posts with the confirm prefix. On yes, a dialog
    /// creates the form and posts with the plain prefix, which stores the form on the booking.
    /// </summary>
    internal sealed class FillServiceCustomFormRequest : FillRequestBase
    {
        private const string _postbackPrefix = "ServiceCustomForm_";
        /// <summary>
        /// This prefix begins with the plain prefix, so IsPostBackRequest accepts both round trips
        /// and IsFillRequest tells them apart.
        /// </summary>
        private const string _confirmPrefix = "ServiceCustomForm_Confirm_";

        public FillServiceCustomFormRequest(Page page, AssignServicesInfo wizardData)
            : base(page, wizardData)
        {
        }

        protected override string PostBackPrefix
        {
            get { return _postbackPrefix; }
        }

        /// <summary>
        /// Given a booking ID, that booking is prompted for. Otherwise the first booking in
        /// depth-first order whose service has a form type but which has no form yet is chosen. The
        /// confirm posts flag|fragmentID|formTypeID|serviceID.
        /// </summary>
        public override bool FillData(Guid? bookingID)
        {
            ServiceBookingInfo bookingInfo = bookingID.HasValue ? GetBookingRecursive(WizardData.Bookings, bookingID.Value) : GetBookingRecursive(WizardData.Bookings, BookingNeedsCustomForm);
            if (bookingInfo != null)
            {
                var serviceInfo = WizardData.Services[bookingInfo.ServiceID];
                string message = GetResourceString("CustomFormConfirmationMessage", HttpUtility.JavaScriptStringEncode(serviceInfo.ServiceName));

                Page.ClientScript.RegisterStartupScript(GetType(), "CustomFormConfirmation", string.Format(
                    @"if (confirm('{0}')){{ __doPostBack('__Page','{3}1|{1}|{2}|{4}');}}
							else{{ __doPostBack('__Page','{3}0|{1}|{2}|{4}');}}", message, bookingInfo.FragmentID, serviceInfo.CustomFormTypeID, _confirmPrefix, bookingInfo.ServiceID), true);
                return false;
            }
            return true;
        }

        public override PostBackResult ProcessPostBack(string argument)
        {
            return IsFillRequest(argument) ? ProcessFillPostBack(ParsePostBackData(argument)) : ProcessConfirmPostBack(ParsePrefixedData(argument, _confirmPrefix));
        }

        public bool IsFillRequest(string argument)
        {
            // Compared without the ignore-case option used by IsPostBackRequest.
            return !argument.StartsWith(_confirmPrefix);
        }

        /// <summary>
        /// A booking that already has a form, or whose service is unknown or has no form type,
        /// needs nothing.
        /// </summary>
        private bool BookingNeedsCustomForm(ServiceBookingInfo bookingInfo)
        {
            if (bookingInfo.CustomFormID == Guid.Empty)
            {
                ServiceInfoDetail serviceInfo;
                return WizardData.Services.TryGetValue(bookingInfo.ServiceID, out serviceInfo) && serviceInfo.CustomFormTypeID != Guid.Empty;
            }
            return false;
        }

        /// <summary>
        /// The fields are flag, booking fragment ID, form type ID and service ID. On yes, the
        /// dialog script posts 1|booking|type|createdID, or 0|booking|type| if the dialog returns
        /// nothing. The returned result reflects only the confirm answer.
        /// </summary>
        private PostBackResult ProcessConfirmPostBack(string[] args)
        {
            bool isConfirmed = ConvertHelper.ParseInt(args[0]) == 1;
            Guid bookingID = ConvertHelper.ParseGuid(args[1]);
            Guid customFormTypeID = ConvertHelper.ParseGuid(args[2]);
            Guid serviceID = ConvertHelper.ParseGuid(args[3]);
            var result = new PostBackResult { BookingID = bookingID, IsSuccessful = isConfirmed };

            if (isConfirmed)
            {
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "ServiceCustomForm", string.Format(
                    @"var response = OpenStdDialog('Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx',
							'Action=Create&ReturnValueExt=false&ObjectTypeID={1}&ServiceID={0}&OrderRecipientId={2}', '', '1078', '618', 1, '', 0); 

									if (typeof(response) != 'undefined' && response != null)
									{{
										__doPostBack('__Page','{3}1|{4}|{1}|' + response[0]);
									}}
									else{{__doPostBack('__Page','{3}0|{4}|{1}|');}}", serviceID, customFormTypeID,
                    WizardData.Order.RecipientID, _postbackPrefix, bookingID), true);
            }

            return result;
        }

        /// <summary>
        /// The fields are flag, booking fragment ID, form type ID and created object ID. For a
        /// simple CI type the object ID itself is stored. Otherwise its related
        /// "RelatedSPSCommonClassBase.ID" is stored. A non-empty CustomFormID keeps
        /// BookingNeedsCustomForm from picking this booking again.
        /// </summary>
        private PostBackResult ProcessFillPostBack(string[] args)
        {
            bool isOk = ConvertHelper.ParseInt(args[0]) == 1;
            Guid bookingID = ConvertHelper.ParseGuid(args[1]);
            var result = new PostBackResult { BookingID = bookingID, IsSuccessful = isOk };

            if (isOk)
            {
                Guid customFormTypeId = ConvertHelper.ParseGuid(args[2]);
                Guid customFormId = ConvertHelper.ParseGuid(args[3]);
                ServiceBookingInfo bookingInfo = GetBookingRecursive(WizardData.Bookings, bookingID);

                Guid customFormID = SPSDataEngineSchemaReader.TypeIsSimpleCi(customFormTypeId) ? customFormId : ConvertHelper.ParseGuid(ObjectReader.GetValue(customFormTypeId, customFormId, "RelatedSPSCommonClassBase.ID"));
                bookingInfo.CustomFormID = customFormID;
            }

            return result;
        }
    }
	/// <summary>
	/// Books the services selected in the grid. A plain service is booked directly, while a
	/// non-empty set first opens an edit dialog and stops there.
	/// </summary>
	internal sealed class FillServiceSetRequest : FillRequestBase
	{
		private const string _postbackPrefix = "ServiceSetProccessed_";
		private readonly ServicesGrid _grid;

		public FillServiceSetRequest(Page page, AssignServicesInfo wizardData, ServicesGrid grid) : base(page, wizardData)
		{
			_grid = grid;
		}

		protected override string PostBackPrefix
		{
			get { return _postbackPrefix; }
		}

		public override bool FillData(Guid? bookingID)
		{
			// A null grid or selection adds nothing and returns true.
			RecordCollection recordCollection = _grid?.SelectedRows;
			if (recordCollection != null)
			{
				HashSet<Guid> serviceSetsProccessed = WizardData.SelectedServicesProccessed;

				foreach (ServiceData serviceData in recordCollection.Values)
				{
					Guid id = serviceData.Id;
					Guid typeId = serviceData.TypeId;
					// Processed IDs are skipped, so a later call continues past the set handled by
					// the last postback.
					if (!serviceSetsProccessed.Contains(id))
					{
						bool nonEmpty = false;
						// Bundles, configuration groups and service sets all count as sets.
						bool isSet = typeId == Portal.Common.DataContracts.PortalConsts.ServiceBundleTypeID
					 || typeId == Portal.Common.DataContracts.PortalConsts.ConfigurationGroupTypeID || typeId == Portal.Common.DataContracts.PortalConsts.ServiceSetTypeID;
						if (isSet)
						{
							Portal.Common.DataContracts.CombinedServiceInfo info =
							ServiceHelper.GetCombinedServiceInfo(id, CombinedServiceType.ServiceSet);
							// A set is non-empty only if it has at least one child that is not
							// hidden. Empty sets fall through and are booked like plain services.
							nonEmpty = info.ChildElements != null && info.ChildElements.Exists(s => !s.Hidden);
						}

						if (isSet && nonEmpty)
						{
							// The dialog's response is appended after "{set ID}|" and may itself
							// hold further '|'-separated paths, which ProcessPostBack splits.
							Page.ClientScript.RegisterStartupScript(Page.GetType(), "EditServiceSet",
									 string.Format(@"var response = OpenDialog('/SPS/', '{1}', 'ServiceCatalog/Wizards/AssignServices/EditServiceSet.aspx',
																			'&ID={0}&Name={2}&RecipientId={4}','', '500', '420', 1 ); 
																				if (typeof(response) != 'undefined')
																				{{
																					__doPostBack('__Page','{3}{0}|' + response);
																				}}",
										 id, GetResourceString("ConfigureServiceSet"),
										 HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode((ClassReader.GetValue("SPSArticleClassBase", id, "SSPName")).ToString())),
										 _postbackPrefix,
										 WizardData.Order.RecipientID),
										 true);
							return false;
						}

						else
						{
							// The item is recorded as booked, direct and processed, so later calls
							// skip it.
							var bookingInfo = AssignServicesHelper.CreateServiceBokingInfo(id, WizardData.SelectedCatalogID);
							WizardData.Bookings.Add(bookingInfo);
							WizardData.DirectServices.Add(id);
							WizardData.SelectedServicesProccessed.Add(id);
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// For example, "ServiceSetProccessed_S|A_E1|B_E2,C_E3" books set S with child A (element
		/// E1). The path "B_E2,C_E3" then finds the already created child with element E2 and adds
		/// C (element E3) under it. A parent must come in an earlier path than its descendants,
		/// because lookups only search bookings created so far.
		/// </summary>
		public override PostBackResult ProcessPostBack(string argument)
		{
			var serviceSetServices = WizardData.ServiceSetServices;
			var directServices = WizardData.DirectServices;
			var childServices = new List<ServiceBookingInfo>();

			string[] servicePaths = ParsePostBackData(argument);
			Guid serviceID = ConvertHelper.ParseGuid(servicePaths[0]);
			var topBooking = AssignServicesHelper.CreateServiceBokingInfo(serviceID, WizardData.SelectedCatalogID);

			for (int index = 1; index < servicePaths.Length; index++)
			{
				Tuple<Guid, Guid>[] servicePath = Array.ConvertAll(servicePaths[index].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), ParseServiceEntry);
				if (servicePath.Length != 0)
				{
					Tuple<Guid, Guid> targetService = servicePath[servicePath.Length - 1];
					if (servicePath.Length == 1)
					{
						ServiceBookingInfo booking =
							AssignServicesHelper.CreateChildServiceBookingInfo(targetService.Item1, targetService.Item2);
						childServices.Add(booking);
						booking.Parent = topBooking;
						booking.ParentBookingId = topBooking.FragmentID;
						directServices.Add(targetService.Item1);

						UpdateServiceSetServices(serviceSetServices, serviceID, targetService.Item1);
					}
					else
					{
						// The first step searches the set's direct children by element ID. Each
						// further step searches the previous match's ChildServices.
						ServiceBookingInfo targetParent = childServices.Find(b => b.ServiceElementID == servicePath[0].Item2);
						for (int i = 1; i < servicePath.Length - 1; i++)
						{
							int current = i;
							targetParent = Array.Find(targetParent.ChildServices, b => b.ServiceElementID == servicePath[current].Item2);
						}

						if (targetParent != null)
						{
							ServiceBookingInfo booking = AssignServicesHelper.CreateChildServiceBookingInfo(targetService.Item1, targetService.Item2);
							booking.Parent = targetParent;
							booking.ParentBookingId = targetParent.FragmentID;
							// Append returns a new array, so it is assigned back to the parent.
							targetParent.ChildServices = Append(targetParent.ChildServices, booking);
							directServices.Add(targetService.Item1);

							// A nested service is recorded under its parent's service ID rather
							// than the top set's ID.
							UpdateServiceSetServices(serviceSetServices, targetParent.ServiceID, targetService.Item1);
						}
					}
				}
			}

			// Attached only after all paths are processed. Nested bookings are already linked
			// through the parent objects held in the list.
			topBooking.ChildServices = childServices.ToArray();

			directServices.Add(serviceID); //Сет сервисов также является сервисом и на него есть ссылка
			WizardData.TopCombinedServiceId = serviceID; //Для последующего получения
			WizardData.Bookings.Add(topBooking);
			WizardData.SelectedServicesProccessed.Add(serviceID);

			return new PostBackResult {BookingID = topBooking.FragmentID, IsSuccessful = true};
		}

		/// <summary>
		/// Adds the service to the set's existing entry, or creates an entry with just this
		/// service.
		/// </summary>
		private static void UpdateServiceSetServices(IDictionary<Guid, HashSet<Guid>> serviceSetServices, Guid setID, Guid serviceID)
		{
			if (serviceSetServices.ContainsKey(setID))
			{
				serviceSetServices[setID].Add(serviceID);
			}
			else
			{
				serviceSetServices.Add(setID, new HashSet<Guid> { serviceID });
			}
		}

		/// <summary>
		/// Parses "serviceID_elementID" into (service ID, element ID). The text needs at least two
		/// '_'-separated parts.
		/// </summary>
		private static Tuple<Guid, Guid> ParseServiceEntry(string text)
		{
			Guid[] ids = Array.ConvertAll(text.Split('_'), ConvertHelper.ParseGuid);
			return Tuple.Create(ids[0], ids[1]);
		}

		/// <summary>
		/// Array.Resize copies into a new array one element longer. The caller must use the
		/// returned array.
		/// </summary>
		private static T[] Append<T>(T[] array, T element)
		{
			int originalLength = array.Length;
			Array.Resize(ref array, originalLength + 1);
			array[originalLength] = element;
			return array;
		}
	}
}
