/*
 * First page of the rebook wizard, where the user picks a new cost center, a new consumer, or both
 * for a selected service booking. On the wizard's first load it reads the first selected booking's
 * current cost center and consumer. It also finds the bookings the order service groups with that
 * booking and keeps them in view state. ValidatePageData checks the choice and asks the order
 * service whether the bookings can be moved. When other bookings depend on them, it stores a
 * confirmation message and their IDs instead of failing with an alert. OnPreRender hands these
 * messages to the client script, and a postback whose event argument starts with
 * AddBookingsWhereBookingAreRequired answers the confirmation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;

using Ajax;

using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Wizards;
using talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates;
using BoundControls = talnerex.SPS.WebUI.Components.Controls.BoundControls;

namespace talnerex.Portal.WebUI.Wizards.RebookServices
{
	public class FirstPage : WizardDataPageControl<RebookServicesInfo>
	{
		protected BoundControls.TextBoxLink CostCenterTextBoxLink;
		protected BoundControls.TextBoxLink ConsumerTextBoxLink;

		/// <summary>
		/// Plain field, not view state: it is filled only during the wizard's first load and is
		/// empty on every later request.
		/// </summary>
		private string _relatedBookingExistsConfirmString = string.Empty;
		private string _relatedBookingsViewStateKey = "RelatedBookings";
		/// <summary>
		/// Bookings grouped with the selected one, excluding it. It is null until the wizard's
		/// first load sets it, and it is kept in view state across postbacks.
		/// </summary>
		private List<ServiceBookingInfo> _relatedBookings
		{
			get
			{
				object viewStateObj = ViewState[_relatedBookingsViewStateKey];
				return viewStateObj != null ? (List<ServiceBookingInfo>) viewStateObj : null;
			}
			set { ViewState[_relatedBookingsViewStateKey] = value; }
		}

		/// <summary>
		///  Подчиненные бронирования, не включая выбранные
		/// </summary>
		protected bool RelatedBookingExists
		{
			// False when the list was never set, for example when no object was selected.
			get { return _relatedBookings != null ? _relatedBookings.Count > 0 : false; }
		}

		protected string RelatedBookingExistsConfirmString 
		{ 
			get { return _relatedBookingExistsConfirmString; }
		}

		private string _bookingWhereCurrentBookingAreRequredViewStateKey = "BookingWhereCurrentBookingAreRequred";
		/// <summary>
		/// Never null: a missing entry reads as a fresh empty list that is not stored until it is
		/// assigned.
		/// </summary>
		private List<Guid> _bookingWhereCurrentBookingAreRequred
		{
			get
			{ 
				return ViewState[_bookingWhereCurrentBookingAreRequredViewStateKey] == null ? new List<Guid>() :
					(List<Guid>)ViewState[_bookingWhereCurrentBookingAreRequredViewStateKey];
			}
			set { ViewState[_bookingWhereCurrentBookingAreRequredViewStateKey] = value; }
		}

		private string _rebookWhereAreRequiredConfirmationMessageViewStateKey = "RebookWhereAreRequiredConfirmationMessage";
		/// <summary>
		/// Empty string when nothing is stored. It is set only for the RequiredForEachOtherExists
		/// result and cleared before each validation.
		/// </summary>
		private string _rebookWhereAreRequiredConfirmationMessage
		{
			get
			{
				return ViewState[_rebookWhereAreRequiredConfirmationMessageViewStateKey] == null ? string.Empty :
					(string)ViewState[_rebookWhereAreRequiredConfirmationMessageViewStateKey];
			}
			set { ViewState[_rebookWhereAreRequiredConfirmationMessageViewStateKey] = value; }
		}

		/// <summary>
		/// Turned off by the confirmation postback when the answer is not "1". It lives only for
		/// the current request.
		/// </summary>
		private bool _needValidate = true;
		protected bool NeedValidate
		{
			get { return _needValidate; }
			set { _needValidate = value; }
		}

		public override bool RequiresDataContext { get { return true; } }

		protected override void OnWizardLoad()
		{
			// Runs once per wizard; later visits rely on view state and the shared data.
			if (IsWizardFirstLoad)
			{
				// load booking info
				if (UserData.SelectObjects != null && UserData.SelectObjects.ObjectIDs != null && UserData.SelectObjects.ObjectIDs.Length > 0)
				{
					// Only the first selected object is inspected. Its cost center and consumer
					// become the originals that the new choice is compared with.
					Guid bookingObjectId = UserData.SelectObjects.ObjectIDs[0];

					ServiceBookingInfo currentBookingInfo = GetCurrentBookingInfo(bookingObjectId);

					// Stored in view state so CollectPageData can add these bookings on a later
					// postback.
					_relatedBookings = GetRelatedBookingsInfo(currentBookingInfo);

					if (_relatedBookings.Count > 0)
					{
						// The message is built only here, so it reaches the client only in the
						// response to this first load.
						_relatedBookingExistsConfirmString = GetRelatedBookingConfirmMessage();
					}

					// If the booking was not found, these stay Guid.Empty, which also leaves the
					// pickers without an exclusion filter.
					UserData.CustomData.OriginalCostCenterID = currentBookingInfo.CostCenter;
					UserData.CustomData.OriginalConsumerID = currentBookingInfo.Recipient;
				}
			}

			if (!IsPagePostBack)
			{
				// On the wizard's first load the pickers show the current owner. When the user
				// returns from a later page, they show the previously chosen values.
				CostCenterTextBoxLink.ReferencedFragmentID = IsWizardFirstLoad ? UserData.CustomData.OriginalCostCenterID : UserData.CustomData.NewCostCenterID;
				ConsumerTextBoxLink.ReferencedFragmentID = IsWizardFirstLoad ? UserData.CustomData.OriginalConsumerID : UserData.CustomData.NewConsumerID;
			}

			// Called on every load; the method itself acts only on non-postback requests.
			InitTextBokLinksWhereExpression();
		}

		/// <summary>
		/// Clears the message and dependent-booking list so values from an earlier check are not
		/// reused.
		/// </summary>
		private void BeforeValidatePageData()
		{
			_rebookWhereAreRequiredConfirmationMessage = string.Empty;
			_bookingWhereCurrentBookingAreRequred = new List<Guid>();
		}

		public override bool ValidatePageData()
		{
			// When the confirmation answer was not "1", the page passes without any check.
			if (!NeedValidate)
				return true;

			BeforeValidatePageData();
			
			// At least one of cost center or consumer must be chosen.
			if(CostCenterTextBoxLink.ReferencedFragmentID == Guid.Empty && ConsumerTextBoxLink.ReferencedFragmentID == Guid.Empty)
			{
				RegisterStartupAlert(GetPageString("Error.NewConsumerORCostCenter"));
				return false;
			}
			
			// Leaving both values unchanged is rejected. For example, with original cost center A
			// and consumer B, choosing A and C passes because the consumer differs.
			if(CostCenterTextBoxLink.ReferencedFragmentID == UserData.CustomData.OriginalCostCenterID && 
					ConsumerTextBoxLink.ReferencedFragmentID == UserData.CustomData.OriginalConsumerID)
			{
				RegisterStartupAlert(GetPageString("Error.OwnershipIsNotChanged"));
				return false;
			}
			
			// Includes the bookings the user agreed to add on an earlier confirmation.
			Guid[] bookignsObjectIds = GetSelectedObjectIds();

			// Only the new consumer is sent to the rebook check; the cost center is not.
			CheckRebookInfo checkRebookInfo = PortalServices.GetOrderService().CheckRebook(bookignsObjectIds, ConsumerTextBoxLink.ReferencedFragmentID);
			
			// For this result and the next, the user only gets an alert listing the booking
			// service names and their related names.
			if(checkRebookInfo.Result == CheckRebookResult.RequiredActiveExists)
			{
				List<string> names, relatedServiceNames;

				UserData.CustomData.FillBookingsServiceNameFromRelation(checkRebookInfo.BookingsRelations, 
					checkRebookInfo.BookingsServiceName, out names, out relatedServiceNames);
				
				string relationString = string.Format(GetPageString("Error.ExcludedExists"), 
					string.Join(",", names.ToArray()), string.Join(",", relatedServiceNames.ToArray()));
				
				RegisterStartupAlert(relationString);
				
				return false;
			}
			
			if(checkRebookInfo.Result == CheckRebookResult.RequirdNotInstalledExists)
			{
				List<string> bookingNames, bookingRiquaredNames;

				UserData.CustomData.FillBookingsServiceNameFromRelation(checkRebookInfo.BookingsRelations, 
					checkRebookInfo.BookingsServiceName, out bookingNames, out bookingRiquaredNames);
				
				string relationString = string.Format(GetPageString("Error.NotInstalledRequiredServicesExists"), 
					string.Join(",", bookingNames.ToArray()), string.Join(",", bookingRiquaredNames.ToArray()));
				
				RegisterStartupAlert(relationString);
				
				return false;
			}
			
			// This result raises no alert. It leaves a confirmation message for the client script
			// and remembers which bookings depend on the ones being rebooked.
			if(checkRebookInfo.Result == CheckRebookResult.RequiredForEachOtherExists)
			{
				List<string> bookingNames, bookingRiquaredNames;

				UserData.CustomData.FillBookingsServiceNameFromRelation(checkRebookInfo.BookingsRelations, 
					checkRebookInfo.BookingsServiceName, out bookingNames, out bookingRiquaredNames);
				
				string relationString = string.Format(GetPageString("Error.BookinsAreRequiredForOtherBookings"), 
					string.Join(",", bookingNames.ToArray()), string.Join(",", bookingRiquaredNames.ToArray()));
					
				List<Guid> bookingWhereCurrentBookingAreRequired = new List<Guid>();

				// Collects every distinct booking ID from the relation values; null value lists
				// are skipped.
				foreach (var pair in checkRebookInfo.BookingsRelations)
				{
					if(pair.Value != null)
					{
						foreach (var booking in pair.Value)
						{
							if (!bookingWhereCurrentBookingAreRequired.Contains(booking))
							{
								bookingWhereCurrentBookingAreRequired.Add(booking);
							}
						}
					}
				}

				_bookingWhereCurrentBookingAreRequred = bookingWhereCurrentBookingAreRequired;

				_rebookWhereAreRequiredConfirmationMessage = relationString;
				
				// Still returns false, so the wizard stays on this page until the confirmation
				// postback.
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Получить идентификаторы бронирований с учетом 
		/// связанных бронирований
		/// </summary>
		/// <returns>Идентификаторы бронирований <see cref="Guid"/></returns>
		private Guid[] GetSelectedObjectIds()
		{
			// Selected IDs come first, then additional ones not already present; the result is
			// empty if ObjectIDs is null.
			var bookingIDs = new List<Guid>();

			if (UserData.SelectObjects.ObjectIDs != null)
			{
				bookingIDs.AddRange(UserData.SelectObjects.ObjectIDs);

				foreach (Guid booking in UserData.CustomData.AdditionalBookingsToRebook)
				{
					if (!bookingIDs.Contains(booking))
					{
						bookingIDs.Add(booking);
					}
				}
			}
			return bookingIDs.ToArray();
		}

		/// <summary>
		/// Установка условия по текущей позиции
		/// Позиция не должна попасть в выбранные
		/// </summary>
		private void InitTextBokLinksWhereExpression()
		{
			// Filters are set only on the initial request, and an empty original leaves that
			// picker unfiltered.
			if (!IsPagePostBack)
			{
				if (UserData.CustomData.OriginalCostCenterID != Guid.Empty)
				{
					// Excludes the current cost center so it cannot be picked as the new one.
					CostCenterTextBoxLink.WhereClause = string.Format("ID <> '{0}'", UserData.CustomData.OriginalCostCenterID);
				}

				if (UserData.CustomData.OriginalConsumerID != Guid.Empty)
				{
					ConsumerTextBoxLink.WhereClause = string.Format("ID <> '{0}'", UserData.CustomData.OriginalConsumerID);
				}
			}
		}

		public override void CollectPageData()
		{
			// Empty pickers are stored as Guid.Empty; FinishPage creates an order only if at least
			// one of the two is set.
			UserData.CustomData.NewCostCenterID = CostCenterTextBoxLink.ReferencedFragmentID;
			UserData.CustomData.NewConsumerID = ConsumerTextBoxLink.ReferencedFragmentID;

			// При повторном переходе выбранные бронирования не должны добавляться
			// т.е. переход на предыдущую страницу с потерей данных
			if (UserData.CustomData.BookingsObjectID.Count == 0)
			{
				if (UserData.SelectObjects != null && UserData.SelectObjects.ObjectIDs != null)
				{
					foreach (Guid bookingObjectId in UserData.SelectObjects.ObjectIDs)
					{
						if (!UserData.CustomData.BookingsObjectID.Contains(bookingObjectId))
						{
							UserData.CustomData.BookingsObjectID.Add(bookingObjectId);
						}
					}
				}
				// Related bookings found on the wizard's first load are added to the booking list
				// with the selection, without duplicates.
				if (_relatedBookings != null && _relatedBookings.Count > 0)
				{
					foreach (ServiceBookingInfo related in _relatedBookings)
					{
						if (!UserData.CustomData.BookingsObjectID.Contains(related.ObjectID))
						{
							UserData.CustomData.BookingsObjectID.Add(related.ObjectID);
						}
					}
				}		
			}

			base.CollectPageData();
		}
		#region Get info for relation 
		/// <summary>
		/// Получает информацию о текущем бронировании
		/// при создании связанного заказа текущее бронирование
		/// всегда будет одно
		/// </summary>
		/// <param name="bookingObjectId">Бронирование <see cref="Guid"/></param>
		/// <returns>Информация о зависимостях <see cref="ServiceBookingInfo"/></returns>
		private ServiceBookingInfo GetCurrentBookingInfo(Guid bookingObjectId)
		{
			var bookingInfo = new ServiceBookingInfo();

			// An empty ID skips the query and returns an info whose fields are all Guid.Empty.
			if (bookingObjectId != Guid.Empty)
			{
				// Looks up the booking by its object ID; only the first matching row is used.
				DataTable bookingTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, 
					"ID, [Expression-ObjectId], CostCenter, Consumer", string.Format("[Expression-ObjectId] = '{0}'", bookingObjectId));

				if (bookingTable.Rows.Count > 0)
				{
					bookingInfo.FragmentID = ConvertHelper.ParseGuid(bookingTable.Rows[0]["ID"], Guid.Empty);
					bookingInfo.ObjectID = ConvertHelper.ParseGuid(bookingTable.Rows[0]["Expression-ObjectId"], Guid.Empty);
					bookingInfo.CostCenter = ConvertHelper.ParseGuid(bookingTable.Rows[0]["CostCenter"], Guid.Empty);
					bookingInfo.Recipient = ConvertHelper.ParseGuid(bookingTable.Rows[0]["Consumer"], Guid.Empty);
				}
			}
			return bookingInfo;
		}

		/// <summary>
		/// Получить список подчиненных бронирований
		/// </summary>
		/// <param name="bookingInfo">Бронирование</param>
		/// <returns>Список подчиненных бронирований</returns>
		private List<ServiceBookingInfo> GetRelatedBookingsInfo(ServiceBookingInfo bookingInfo)
		{ 
			// No per-row callback.
			return GetRelatedBookingsInfo(bookingInfo, null);
		}

		private List<ServiceBookingInfo> GetRelatedBookingsInfo(ServiceBookingInfo bookingInfo, Action<ServiceBookingInfo> action)
		{
			var result = new List<ServiceBookingInfo>();
			
			if (bookingInfo != null)
			{
				// Asks the order service for the booking set that goes with this booking.
				Guid[] bookings = PortalServices.GetOrderService().PrepareRebookBookings(new []{bookingInfo.ObjectID});

				// A result with one entry or none means only the booking itself, so no query is
				// made. For example, a result of X, Y, Z for X loads rows for Y and Z.
				if (bookings != null && bookings.Length > 1)
				{
					var whereExpressions = new List<string>();
					whereExpressions.Add(string.Format("{0}", AsqlHelper.BuildInCondition("[Expression-ObjectId]", bookings)));
					// Excludes the current booking from the rows.
					whereExpressions.Add(string.Format("[Expression-ObjectId] <> '{0}'", bookingInfo.ObjectID));
					
					DataTable bookingTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, "ID, [Expression-ObjectId], BookingID, ServiceName", 
						string.Join(" AND ", whereExpressions.ToArray()));

					foreach (DataRow row in bookingTable.Rows)
					{
						var related = new ServiceBookingInfo();

						related.FragmentID = ConvertHelper.ParseGuid(row["ID"], Guid.Empty);
						related.ServiceName = ConvertHelper.ParseString(row["ServiceName"], string.Empty);
						related.BookingID = ConvertHelper.ParseString(row["BookingID"], string.Empty);
						related.ObjectID = ConvertHelper.ParseGuid(row["Expression-ObjectId"], Guid.Empty);
						
						// Optional hook applied to each row before it is added.
						if (action != null)
						{
							action(related);
						}
						
						result.Add(related);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Получить информацию о подчиненных бронированиях
		/// </summary>
		/// <returns>Информация о подчиненных бронированиях</returns>
		private string GetRelatedBookingConfirmMessage()
		{
			string relationExistString = string.Empty;
			
			if (_relatedBookings != null && _relatedBookings.Count > 0)
			{
				string messageFormat = GetPageString("RelatedBookingExists");

				var relatedInfoParts = new List<string>();

				// The newline entries frame the list: joining with newlines puts an empty line
				// before and after the booking lines.
				relatedInfoParts.Add(Environment.NewLine);
				
				foreach (ServiceBookingInfo bookingInfo in _relatedBookings)
				{
					relatedInfoParts.Add(string.Format("{0} {1}", bookingInfo.BookingID, bookingInfo.ServiceName));
				}
				relatedInfoParts.Add(Environment.NewLine);
				
				// Placeholder {0} of the resource string gets a newline, and {1} gets the framed
				// list of "BookingID ServiceName" lines.
				relationExistString = string.Format(messageFormat, Environment.NewLine, string.Join(Environment.NewLine, relatedInfoParts.ToArray()));
			}
			return relationExistString;
		}
		#endregion
		protected override void OnPreRender(EventArgs e)
		{
			// Makes the static AjaxMethod GetUserCostCenter callable from the page's client
			// script.
			Ajax.Utility.RegisterTypeForAjax(typeof (FirstPage), Page);
			
			base.OnPreRender(e);
			
			System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
			
			// Messages are serialized with JavaScriptSerializer before being placed in the script;
			// an empty message stays an empty string.
			string rebookWhereAreRequiredConfirmationMessage = !string.IsNullOrEmpty(_rebookWhereAreRequiredConfirmationMessage) ? 
				serializer.Serialize(_rebookWhereAreRequiredConfirmationMessage) : string.Empty;
			
			string relatedBookingExistsConfirmString = !string.IsNullOrEmpty(RelatedBookingExistsConfirmString) ? 
				serializer.Serialize(RelatedBookingExistsConfirmString) : string.Empty;

			// Declares the global variables the registered script file reads. These are both
			// messages, whether related bookings exist as a JavaScript boolean literal, and the
			// cost center picker's client ID.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "RebookServicesPage", string.Format(@"var rebookWhereAreRequiredConfirmationMessage = '{0}'; var relatedBookingExistsConfirmString = '{1}';
					var relatedBookingExists = {2}; var costCenterTextBoxLinkClientID = '{3}'; ", rebookWhereAreRequiredConfirmationMessage, relatedBookingExistsConfirmString, RelatedBookingExists.ToString().ToLower(), CostCenterTextBoxLink.ClientID), true);
		
			RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Wizards/RebookServices/FirstPage.js"), false);
		}

		protected override void OnLoad(EventArgs e)
		{
			// Handled before base.OnLoad, so the confirmation answer is applied before the base
			// page processes the postback.
			if (Page.IsPostBack)
			{
				CheckAddingBookingsWhereBookingsAreRequired();
			}

			base.OnLoad(e);
		}

		private void CheckAddingBookingsWhereBookingsAreRequired()
		{
			// Expected form is "AddBookingsWhereBookingAreRequired|answer"; any other argument is
			// ignored.
			string eventArgument = Page.Request["__EVENTARGUMENT"];
			
			if (eventArgument != null && eventArgument.StartsWith("AddBookingsWhereBookingAreRequired"))
			{
				string[] eventArguments = eventArgument.Split("|".ToCharArray());
			
				if (eventArguments.Length > 1)
				{
					// Makes the wizard treat this postback as a Next click.
					Wizard.buttonCommand = WizardControl.ButtonCommand.Next;

					// Answer "1", compared case-insensitively, adds the dependent bookings found
					// by the last check, so the next CheckRebook includes them. Any other answer
					// skips validation.
					if (string.Compare(eventArguments[1], "1", true) == 0)
					{
						UserData.CustomData.AdditionalBookingsToRebook = _bookingWhereCurrentBookingAreRequred;
					}
					else
					{
						NeedValidate = false;
					}

					// Clears the stored message and list after they have been used, then runs page
					// validation.
					BeforeValidatePageData();
					
					Page.Validate();
				}
			}
		}

		[AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
		public static Guid GetUserCostCenter(string userIdString)
		{
			Guid result = Guid.Empty;
			
			// An unparsable string becomes Guid.Empty and returns Guid.Empty without a lookup.
			Guid userId = ConvertHelper.ParseGuid(userIdString, Guid.Empty);

			if (userId != Guid.Empty)
			{
				var costCenter = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue("SPSUserClassBase", userId, "T(SPSCommonClassBase).CostCenter");
				// Any value that is not a Guid returns Guid.Empty.
				result = costCenter is Guid ? (Guid) costCenter : Guid.Empty; 
			}
			return result;
		}
	}
}
