/*
 * Drives the wizard step that asks the user for a technical target for each booked service.
 * FillData picks the next booking that still lacks a target: either the one named by ID, or the
 * first one found by a depth-first walk that follows per-set rules loaded from the database. It
 * then stores filter expressions for the target picker in the session and registers a script that
 * opens the picker dialog and posts the choice back. ProcessPostBack writes the chosen target into
 * that booking and, where allowed, into related bookings. FillData returns false while a dialog is
 * pending and true once no booking needs one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.WebUI.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.WebUI.Wizards.AssignServices
{
	internal sealed class FillServiceTargetRequest : FillRequestBase
	{
		/// <summary>
		/// Its full name is the startup script key, so at most one target dialog script is
		/// registered per page request.
		/// </summary>
		private static readonly Type _thisType = typeof(FillServiceTargetRequest);

		public FillServiceTargetRequest(Page page, AssignServicesInfo wizardData)
			: base(page, wizardData)
		{
		}

		/// <summary>
		/// Embedded as placeholder 10 in the dialog script, so the argument posted back starts with
		/// it.
		/// </summary>
		protected override string PostBackPrefix => "ServiceTarget_";

		public override bool FillData(Guid? bookingID)
		{
			ServiceBookingInfo bookingWithoutTarget;
			var bookings = WizardData.Bookings.ToArray();
			Guid? targetId = null;
			Guid? targetServiceId = null;
			var services = WizardData.Services;

			// With an explicit booking ID, an existing target or target service on that booking is
			// passed to the dialog as the current selection, and it also stops a cancel from
			// posting back.
			if (bookingID.HasValue)
			{
				bookingWithoutTarget = GetBookingRecursive(bookings, bookingID.Value);
				if (bookingWithoutTarget.TargetID != Guid.Empty)
				{
					targetId = bookingWithoutTarget.TargetID;
				}
				if (bookingWithoutTarget.TargetServiceId != Guid.Empty)
				{
					targetServiceId = bookingWithoutTarget.TargetServiceId;
				}
			}
			else 
			{
				// Maps child service IDs to parent service IDs; if no booking has children, the
				// map stays empty and the empty config lets every child ask for a target.
				var servicesHierarchyMap = new Dictionary<Guid, Guid>();
				GetCombinedServiceHierarchy(bookings, servicesHierarchyMap);
				var config = new ChildServiceTargetConfig();
				if (servicesHierarchyMap.Count > 0)
				{
					config = GetTargetConfigFromServiceSet(servicesHierarchyMap);
				}
				var checker = new ServiceTargetChecker(services, config);
				bookingWithoutTarget = checker.GetNextBookingForTarget(bookings);
			}
			
			if (bookingWithoutTarget != null)
			{
				var svcIDWithoutTarget = bookingWithoutTarget.ServiceID;
				var svcWithoutTarget = services[svcIDWithoutTarget];

				// The incident computer is passed only when the incident initiator is the order
				// recipient and a computer is set; otherwise the parameter is empty.
				var initiatorGuidString = (WizardData.IncidentInitiator == WizardData.Order.RecipientID && WizardData.IncidentComputer != Guid.Empty) ? WizardData.IncidentComputer.ToString("D") : string.Empty;

				// Required services are opened without the combined-service context.
				var topCombinedServiceId = WizardData.RequiredServices.Contains(svcIDWithoutTarget) ? Guid.Empty : WizardData.TopCombinedServiceId;
				var servicesHasCombinedService = false;
				var servicesWithSameTargetCount = 0;
				Guid[] usedAsTargetServices;
				Guid[] usedAsTargetServicesOfType;
				// The callback runs for each related booking. It counts other services that share
				// this target type and have no target yet, and it flags whether any of them is not
				// of the plain service type.
				talnerex.Portal.Client.Common.ServiceHelper.GetTargetIDsForOrderItem(bookingWithoutTarget,
					bookings,
					bi => bi.ChildServices,
					bi => services.ContainsKey(bi.ServiceID) ? services[bi.ServiceID] : null,
					bi => bi.TargetID,
					bi => bi.TargetServiceId,
					(bi, serviceID, service) =>
					{
						//Consider all service which are also in wizard and with same target and without set target instance/ target service
						if (service.TargetType == svcWithoutTarget.TargetType &&
							bi.TargetID == Guid.Empty && bi.TargetServiceId == Guid.Empty &&
							serviceID != svcIDWithoutTarget)
						{
							servicesWithSameTargetCount++;
						}
						//Combined Service has identical instance that is only set if other services are used and not if only combined service is used 
						//so only set it if other services are used.
						if (!servicesHasCombinedService && service.TypeID != PortalConsts.ServiceTypeID)
						{
							servicesHasCombinedService = true;
						}
					},
					out usedAsTargetServices,
					out usedAsTargetServicesOfType);

				// Set whereclause for target id.
				if (usedAsTargetServices.Length > 0)
				{
					// Excludes targets already used by other bookings; the clause is stored in the
					// session keyed by this service's ID.
					var whereClauseTarget = AsqlHelper.BuildInCondition(
						"T(SPSTargetingClassTarget).ID NOT", usedAsTargetServices);

					SessionManagerHelper.SetValue(AssignServicesInfo.UsedAsTargetWhereExpressionCollectionKey,
						svcWithoutTarget.ID.ToString("D"), whereClauseTarget);
				}

				//Set whereclause for target service id.
				var hasTargetService = targetServiceId.HasValue || usedAsTargetServicesOfType.Length > 0;
				if (hasTargetService)
				{
					// Keeps services from the used-as-target list that have a provisioning process
					// and are not this service, narrowed below by instance type.
					var whereExpressionParameters = new List<string>
					{
						AsqlHelper.BuildInCondition("ID", usedAsTargetServicesOfType),
						"ProvisioningProcess IS NOT NULL",
						$"ID <> '{svcWithoutTarget.ID}'"
					};
					switch (svcWithoutTarget.TargetType)
					{
						case ServiceTargetType.Account:
							whereExpressionParameters.Add($"InstanceTypeID = '{PortalConsts.AccountTypeID}'");
							break;
						case ServiceTargetType.Computer:
							whereExpressionParameters.Add($"InstanceTypeID = '{PortalConsts.ComputerTypeID}'");
							break;
						case ServiceTargetType.AccountOrComputer:
							whereExpressionParameters.Add($"(InstanceTypeID = '{PortalConsts.ComputerTypeID}' OR InstanceTypeID = '{PortalConsts.AccountTypeID}')");
							break;
					}
					var whereClauseTargetService = String.Join(" AND ", whereExpressionParameters.ToArray());
					SessionManagerHelper.SetValue(AssignServicesInfo.UsedAsTargetServiceWhereExpressionCollectionKey,
						svcWithoutTarget.ID.ToString("D"), whereClauseTargetService);
				}

				// Height is 250 for the three target types and 0 for any other, plus 50 for the
				// target service field; for example, Computer with a target service gives 300.
				int height = 0;
				switch (svcWithoutTarget.TargetType)
				{
					case ServiceTargetType.Account:
					case ServiceTargetType.Computer:
						height = 250;
						break;
					case ServiceTargetType.AccountOrComputer:
						height = 250;
						break;
				}

				if (hasTargetService)
				{
					height += 50;
				}

				// Reusing the target is offered only when no combined service is involved and at
				// least one other booking could take the same target.
				var useSameTarget = !servicesHasCombinedService && servicesWithSameTargetCount > 0;

				// Doubled braces survive interpolation as single format placeholders, and
				// quadrupled braces become JavaScript block braces after string.Format. On a
				// dialog result the argument is prefix plus 1, fragment ID, service ID, target ID,
				// target service ID and reuse flag, joined by '|'. On cancel, a 0 result is posted
				// only when placeholder 15 is 0, meaning no target was preset.
				var script = "var response = OpenDialog('/SPS/', '{1}', 'ServiceCatalog/Wizards/AssignServices/SelectTarget.aspx',\r\n" +
						$"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t'&Name={{2}}&TargetType={{3}}&ServiceId={{4}}&RecipientId={{5}}&IncidentComputerId={{6}}&IgnoreAudienceSettings={{7}}&TopCombinedServiceId={{8}}'\r\n" +
						$"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t+ '&UseSameTarget={{9}}&ShowTargetService={{11}}&Target{{12}}ID={{13}}','', '500', '{{14}}', 1 );\r\n" +
						$"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\tif (typeof(response) != 'undefined'){{{{__doPostBack('__Page','{{10}}1|{{0}}|{{4}}|' + response.TargetId +'|' + response.TargetServiceId + '|' + response.UseSameTarget);}}}}\r\n" +
						$"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\telse if(!{{15}}){{{{__doPostBack('__Page','{{10}}0|{{0}}|{{4}}||{{9}}');}}}}";
					

				// Placeholder 12 turns the preset parameter into TargetID or TargetServiceID,
				// placeholder 13 carries its value, and placeholder 14 carries the height.
				this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), _thisType.FullName,
					string.Format(script,
						bookingWithoutTarget.FragmentID,
						this.GetResourceString("TechnicalTarget"),
						Page.Server.UrlEncode(svcWithoutTarget.ServiceName),
						(int)svcWithoutTarget.TargetType,
						svcWithoutTarget.ID,
						WizardData.Order.RecipientID,
						initiatorGuidString,
						WizardData.CatalogSelection == PortfolioSelectionMode.Audience,
						topCombinedServiceId,
						useSameTarget,
						PostBackPrefix, hasTargetService,
						targetServiceId.HasValue ? "Service" : "",
						targetId ?? targetServiceId,
						height,
						(targetId.HasValue || targetServiceId.HasValue ) ? 1 : 0), 
					true);

				// False tells the caller a dialog is pending; the true below means no booking
				// needs a target.
				return false;
			}

			return true;
		}

		public override PostBackResult ProcessPostBack(string argument)
		{
			var values = ParsePostBackData(argument);
			// Values follow the script's order: result flag, booking ID, service ID, target ID,
			// target service ID, reuse flag. The last four are read only on success.
			var success = (ConvertHelper.ParseInt(values[0]) == 1);
			var bookingID = ConvertHelper.ParseGuid(values[1]);

			var result = new PostBackResult
			{
				BookingID = bookingID,
				IsSuccessful = success
			};
			if (success)
			{
				var svcID = ConvertHelper.ParseGuid(values[2], Guid.Empty);
				var targetID = ConvertHelper.ParseGuid(values[3], Guid.Empty);
				var targetSvcId = ConvertHelper.ParseGuid(values[4], Guid.Empty);
				var useSameTarget = ConvertHelper.ParseBool(values[5], false);

				// Create from expressionID the instanceID
				if (targetID != Guid.Empty)
				{
					// The dialog returns the target's object ID, which is looked up by
					// [Expression-ObjectId] and replaced by the matching row's ID, or by
					// Guid.Empty when no row matches.
					var fragTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSTargetingClassTarget"), "ID", $"[Expression-ObjectId]='{targetID}'");
					var rows = fragTable.Rows;
					targetID = rows.Count > 0 ? ConvertHelper.ParseGuid(rows[0]["ID"]) : Guid.Empty;
				}

				var service = this.WizardData.Services[svcID];

				// Get the current service booking and all related services
				var booking = GetBookingRecursive(WizardData.Bookings, bookingID);

				if (booking != null)
				{
					// Because the booking itself is filled first, SetTargetRecursive skips it and
					// fills only descendants that share the target type.
					booking.TargetID = targetID;
					booking.TargetServiceId = targetSvcId;
					this.SetTargetRecursive(booking, svcID, service.TargetType, targetID, targetSvcId);
				}

				if (service.AllowIdenticalInstances)
				{
					// When identical instances are set, treat the service as it was
					// selected as target itself.
					service.TargetID = targetID;
				}

				if (useSameTarget)
				{
					// Assign other instances of all bookings with same target
					foreach (var rootBookingInfo in WizardData.Bookings)
					{
						// Walks every root booking, so bookings anywhere in the order that share
						// the target type and have no target receive it too.
						this.SetTargetRecursive(rootBookingInfo, svcID, service.TargetType, targetID, targetSvcId);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Assigns the target to this booking and to its descendants whose service has the given
		/// target type and no target yet. Bookings of the root service and of the target service
		/// itself are skipped.
		/// </summary>
		private void SetTargetRecursive(ServiceBookingInfo booking, Guid rootServiceId, ServiceTargetType targetType, Guid targetId, Guid targetServiceId)
		{
			var currService = WizardData.Services[booking.ServiceID];

			// Assign the same target to subservices with the same target type
			// but only if the type is different from the root service
			// or if the root service allows identical instances (and is the instance itself then)
			if (currService.TargetType == targetType &&
					booking.TargetID == Guid.Empty &&
					booking.TargetServiceId == Guid.Empty &&
					booking.ServiceID != rootServiceId &&
					booking.ServiceID != targetServiceId)
			{
				booking.TargetID = targetId;
				booking.TargetServiceId = targetServiceId;
			}

			foreach (var childBookingInfo in booking.ChildServices)
			{
				this.SetTargetRecursive(childBookingInfo, rootServiceId, targetType, targetId, targetServiceId);
			}
		}

		/// <summary>
		/// A depth-first walk that maps each child booking's service ID to its parent's. Root
		/// bookings are not added, and the first parent found wins for a repeated service; for
		/// example, A with children B and C, and B with child D, gives B to A, C to A, D to B.
		/// </summary>
		private static void GetCombinedServiceHierarchy(IEnumerable<ServiceBookingInfo> bookings,
			IDictionary<Guid, Guid> hierarchy,
			Guid? parentID = null)
		{
			if (bookings != null)
			{
				foreach (var booking in bookings)
				{
					if (parentID != null && !hierarchy.ContainsKey(booking.ServiceID))
					{
						hierarchy.Add(booking.ServiceID, parentID.Value);
					}

					GetCombinedServiceHierarchy(booking.ChildServices, hierarchy, booking.ServiceID);
				}
			}
		}

		/// <summary>
		/// Loads the set-article row for each child and parent pair and records whether
		/// TargetSourceType equals 10, which the checker reads as asking for a target; if a pair
		/// has several rows, the first one is kept.
		/// </summary>
		private static ChildServiceTargetConfig GetTargetConfigFromServiceSet(IDictionary<Guid, Guid> servicesHierarchy)
		{
			var config = new ChildServiceTargetConfig();
			var whereClause = String.Join(" OR ", servicesHierarchy.Select(kv =>
				$"(Article.ID = '{kv.Key}' AND T(SPSArticleClassBase).ID = '{kv.Value}')"));

			var table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle"),
				$"Article, TargetSourceType, T(SPSArticleClassBase).ID AS SetID",
				whereClause);

			foreach (DataRow row in table.Rows)
			{
				var serviceID = row.Field<Guid>("Article");
				var setID = row.Field<Guid>("SetID");
				var askTargetWhenCombinedServiceOrdered = row.Field<int>("TargetSourceType") == 10;

				if (!config.Contains(setID,serviceID))
				{
					config.Add(setID, serviceID, askTargetWhenCombinedServiceOrdered);
				}
			}

			return config;
		}

		#region Private helper classes
		/// <summary>
		/// Pairs are keyed by set ID and service ID joined into one string; the indexer returns
		/// null for unknown pairs, which the checker treats as asking.
		/// </summary>
		private class ChildServiceTargetConfig
		{
			private readonly IDictionary<string, bool> _config = new Dictionary<string, bool>();

			public bool? this[Guid setID, Guid serviceID] => 
				_config.TryGetValue(MakeKey(setID, serviceID), out var askTarget) ? askTarget : (bool?) null;

			public void Add(Guid setID, Guid serviceID, bool askTarget)
			{
				this._config.Add(MakeKey(setID, serviceID), askTarget);
			}

			public bool Contains(Guid setID, Guid serviceID)
			{
				return this._config.ContainsKey(MakeKey(setID, serviceID));
			}

			private static string MakeKey(Guid setID, Guid serviceID)
			{
				return $"{setID}_{serviceID}";
			}
		}

		private class ServiceTargetChecker
		{
			private readonly IDictionary<Guid, ServiceInfoDetail> _services;
			private readonly ChildServiceTargetConfig _childServiceConfig;

			public ServiceTargetChecker(IDictionary<Guid, ServiceInfoDetail> services,
				ChildServiceTargetConfig childServiceConfig)
			{
				this._services = services;
				this._childServiceConfig = childServiceConfig;
			}

			public ServiceBookingInfo GetNextBookingForTarget(IEnumerable<ServiceBookingInfo>  bookings)
			{
				return this.GetNextBookingForTarget(bookings, null);
			}

			/// <summary>
			/// A pre-order depth-first search that returns the first booking whose service has a
			/// target type and no target or target service. Services that allow identical instances
			/// and already have a target are filled in without asking, and the search goes on.
			/// Bookings with an unknown service are skipped, but their children are still searched.
			/// </summary>
			private ServiceBookingInfo GetNextBookingForTarget(IEnumerable<ServiceBookingInfo> bookings, ServiceBookingInfo parent)
			{
				foreach (var booking in bookings)
				{
					//Ignore the child service if it should not be ordered.
					if (this._services.TryGetValue(booking.ServiceID, out var service))
					{
						if (service.TargetType != ServiceTargetType.None && booking.TargetID == Guid.Empty &&
							booking.TargetServiceId == Guid.Empty)
						{
							// Root bookings always qualify; a child qualifies unless its set row
							// says not to ask.
							if (parent == null || (this._childServiceConfig[parent.ServiceID, booking.ServiceID] ?? true))
							{
								if (service.AllowIdenticalInstances && service.TargetID != Guid.Empty)
								{
									booking.TargetID = service.TargetID;
								}
								else
								{
									return booking;
								}
							}

						}
					}

					if (booking.ChildServices != null)
					{
						var childBookingWithoutTarget = this.GetNextBookingForTarget(booking.ChildServices,booking);
						if (childBookingWithoutTarget != null)
						{
							return childBookingWithoutTarget;
						}
					}
				}

				return null;
			}
		}
		#endregion
	}
}
