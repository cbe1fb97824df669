/*
 * Starts provisioning workflows for the approved service bookings of an order, in an order set by
 * a dependency graph between bookings. StartProvisioningForOrder loads the order's bookings and
 * marks the contained children of skip-configured services as Skipped. It builds a Digraph with
 * GetBookingDependencies and starts workflows only for bookings without inbound edges.
 * CompleteBookingProvisioningWorkflow runs when a booking finishes: it records the state, rebuilds
 * the graph, fills in missing targets and starts bookings whose providers are all finished and
 * related. All progress is kept in booking fragment columns, written through UpdateBookingFragment
 * and read back by later passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Valnonex.BizLogic.Common.Contexts;
using Valnonex.Common;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts;
using talnerex.SPS.DataLayer;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Engines.Workers.WorkflowEngine;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.BizLayer.Provisioning
{
	public static class ProvisioningWatcher
	{
		#region Constants

		/// <summary>
		/// Column names shared by the queries, the DataRow reads and the fragment updates below.
		/// </summary>
		const string _id = "ID";
		const string _parentBooking = "ParentBooking";
		/// <summary>
		/// value for provisioning mode indicating that such kind of provisioning is not supported from service configuration
		/// corresponds to TalneRexPortalProvider.ServiceProvisioningMode.NotSupported
		/// </summary>
		const int _provisioningNotSupported = 0;
		const string _target = "Target";

		/// <summary>
		/// ProvisioningStarted is set to 1 for a whole batch before any workflow is created.
		/// ProvisioningStartDate is written just before each workflow starts and is what
		/// ProvisioningAlreadyStarted checks.
		/// </summary>
		const string _provisioningStarted = "ProvisioningStarted";
		const string _provisioningStartDate = "ProvisioningStartDate";


		#endregion


		#region Public methods

		/// <summary>
		/// Creates provisioning workflow for the bookings related to the specified order.
		/// </summary>
		/// <param name="orderObjId">ObjectID of the order.</param>
		/// <param name="bookingsToProvision">Optional. Bookings to create provisioning process for. If not specified then the whole order is processed.</param>
		public static void StartProvisioningForOrder(Guid orderObjId, Guid[] bookingsToProvision = null)
		{
			// Create workflow for each unprocessed booking
			var bookingsDataTable = FragmentRequestBase.SimpleLoad(
				PortalConsts.ServiceBookingClassBaseID,
				"ID, Service.Name as ServiceName, Service.ProvisioningProcess As Workflow, ParentBooking, Service.SkipContainedServicesProvisioning As SkipContained",
				$"Order.[Expression-ObjectID] = '{orderObjId}' AND ApprovalStatus = {(int)Valnonex.BizLogic.Common.Contracts.ServiceApprovalStatus.Approved}");

			var skippedBookingIds = new List<Guid>();
			var skippedChildBookings = new List<Guid>();
			var parentBookingIds = new HashSet<Guid>();
			foreach (DataRow row in bookingsDataTable.Rows)
			{
				// Distinct parent bookings; GetBookingDependencies runs one combined-service
				// relation query per parent.
				if (row.Field<Guid?>(_parentBooking) is Guid parentBookingID)
				{
					parentBookingIds.Add(parentBookingID);
				}

				// Only the descendants collected by AddSkippedBookings are marked Skipped later;
				// the skip-configured booking itself still goes through the normal workflow
				// checks.
				if (row.Field<int>("SkipContained") == 1)
				{
					var id = row.Field<Guid>(_id);
					skippedBookingIds.Add(id);
					AddSkippedBookings(id, bookingsDataTable.Rows, skippedChildBookings);
				}
			}

			var provisioningBookingIds = new List<Guid>();
			// Edges point from a providing booking to the booking that must wait for it, so an
			// inbound edge means "not yet".
			var dependencies = GetBookingDependencies(orderObjId, ToArray(parentBookingIds));
			LogHelper.WriteFormat(LogType.DEBUG, dependencies.ToString());
			// A cycle is only logged. Every booking on a cycle has an inbound edge, so none of
			// them is started by this method.
			if (!dependencies.IsAcyclic)
			{
                var orderNumber = talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(PortalConsts.OrderTypeName, orderObjId, "RelatedSPSSelfServiceOrderItemClassBase.TicketNumber");
				LogHelper.WriteFormat(LogType.WARN, "Order '{0}' (ObjID: {1}) contains cyclic dependencies for combined service child bookings and cannot be provisioned completely", orderNumber, orderObjId);
			}

			var errorBookings = new List<Guid>();
			foreach (DataRow row in bookingsDataTable.Rows)
			{
				// A missing or unparsable ID becomes Guid.Empty, which matches no dependency or
				// skip entry.
				var id = ConvertHelper.ParseGuid(row[_id], Guid.Empty);

				// Skipping applies only inside the optional filter; a null filter means every
				// booking of the order.
				if (skippedChildBookings.Contains(id) && (bookingsToProvision == null || bookingsToProvision.Contains(id)))
				{
					LogHelper.WriteFormat(LogType.DEBUG, "Booking (ID = {0}) is skipped due to Service \"{1}\" configuration.", id, row["ServiceName"]);
					ProvisioningStateHelper.SetBookingProvisioningState(id, BookingProvisioningStatus.Skipped);
					continue;
				}

				if (!row.IsNull("Workflow")) // check for provisioning process association
				{
					// Bookings with inbound edges are left for CompleteBookingProvisioningWorkflow
					// to start once their providers have a status.
					if (!dependencies.HasInbounds(id) 
						&& (bookingsToProvision == null || bookingsToProvision.Contains(id)))
					{
						provisioningBookingIds.Add(id); // collect all suitable boookings in predefined order
					}
				}
				else
				{
					// A booking without a provisioning process cannot run a workflow, so it is
					// collected and closed as Skipped below.
					if (bookingsToProvision == null || bookingsToProvision.Contains(id))
					{
						LogHelper.WriteFormat(LogType.WARN, "Booking (ID = {0}) was not provisioned. Provisioning Process for Service \"{1}\" is not defined.", id, row["ServiceName"]);
						errorBookings.Add(id);
					}
				}
			}

			// This sets ProvisioningStarted on the started bookings first. The completion pass
			// below requires that flag to be unset, so it cannot pick them up again.
			StartProvisioningForBookings(provisioningBookingIds);

			// Each call re-evaluates the whole order, so bookings that depend only on these error
			// bookings can be started by it.
			foreach (var id in errorBookings)
			{
				CompleteBookingProvisioningWorkflow(id, BookingProvisioningStatus.Skipped);
			}
		}

		/// <summary>
		/// Depth-first walk over ParentBooking links. Each level rescans all rows, so every
		/// descendant at any depth is added. A booking under two nested skip roots is added more
		/// than once, which Contains tolerates.
		/// </summary>
		private static void AddSkippedBookings(Guid rootBookingId, DataRowCollection rows, List<Guid> skippedBookings)
		{
			foreach (DataRow row in rows)
			{
				if (row.Field<Guid?>(_parentBooking) == rootBookingId)
				{
					var id = row.Field<Guid>(_id);
					skippedBookings.Add(id);
					AddSkippedBookings(id, rows, skippedBookings);
				}
			}
		}

		/// <summary>
		/// A null or unparsable start date parses to DateTime.MinValue and counts as not started.
		/// </summary>
		static bool ProvisioningAlreadyStarted(Guid bookingId)
		{
			var startDate = ConvertHelper.ParseDateTime(SPS.DataLayer.DataReader.ClassReader.GetValue(PortalConsts.ServiceBookingClassBaseID, bookingId, _provisioningStartDate), DateTime.MinValue);
			return startDate != DateTime.MinValue;
		}

		static void StartProvisioningForBookings(IList<Guid> bookingIds)
		{
			// An empty list issues no query.
			if (bookingIds.Count > 0)
			{
				var dataTable = FragmentRequestBase.SimpleLoad(
					PortalConsts.ServiceBookingClassBaseID,
					@"ID, OrderType, Order.[Expression-ObjectID] As OrderObjID, Service.Name as ServiceName, 
									Service.ProvisioningProcess.T(PLSLComponentClassBase).Name As WorkflowName,
									Order.RequestFor as OrderRecipient, [Expression-ObjectID] as BookingObjID,
									Service.ServiceForm.[Expression-ObjectID] As ConfigurationFormObjID, 
									COALESCE(SimpleServiceForm.[ID], ServiceForm.[Expression-ObjectID]) As SSPFormObjID, Target.[Expression-ObjectID] as TargetObjID, 
									Service.TargetType As TargetType, ParentBooking.T(SPSCommonClassBase).TypeID As ParentBookingCIType, ParentBooking.Service As ParentService, Service,
									Service.UninstallationMode as UninstallationMode, Service.RepairMode as RepairMode",
					AsqlHelper.BuildInCondition(_id, bookingIds));
				// All flags are written before any workflow is created. Any later
				// CompleteBookingProvisioningWorkflow pass that reads these bookings will exclude
				// them.
				foreach (DataRow row in dataTable.Rows)
				{
					var id = row.Field<Guid>(_id);
					UpdateBookingFragment(id, _provisioningStarted, 1);
				}

				// processedCount counts only workflows actually started, while totalWorkflows
				// counts all rows. Example: with 3 rows where the middle one was already started,
				// the counts reach 1 and 2, never 3, so a sleep also follows the last start.
				var processedCount = 0;
				int totalWorkflows = dataTable.Rows.Count;
				foreach (DataRow row in dataTable.Rows)
				{
					var id = row.Field<Guid>(_id);

					// A set ProvisioningStartDate means a workflow was already created for this
					// booking, so it is not created twice.
					if (ProvisioningAlreadyStarted(id))
						continue;

					var bookingObjId = row.Field<Guid>("BookingObjID");
					var workflowName = row.Field<string>("WorkflowName");

					if (!string.IsNullOrEmpty(workflowName) && workflowName.Length > 0)
					{
						StartNewProvisioningWorkflow(workflowName, bookingObjId, id);

						if ((++processedCount) != totalWorkflows)
						{
							// to avoid locking of provisioning history if too many workflows are started, but not after the laststarted workflow
							// 100ms is just a poorman's way to "randomly" start the workflows.
							Thread.Sleep(100);
						}
					}
				}
			}
		}

		/// <summary>
		/// The start date is written before StartWorkflow. If the start throws, the booking still
		/// counts as started for ProvisioningAlreadyStarted. The booking object ID is passed both
		/// as the ServiceBookingID argument and as the workflow's object reference.
		/// </summary>
		static void StartNewProvisioningWorkflow(string workflowName, Guid bookingObjectId, Guid bookingFragmentId)
		{
			LogHelper.WriteFormat(LogType.INFO, "Creating Provisioning workflow '{0}' for booking '{1}'", workflowName, bookingObjectId);
			var factory = new Valnonex.Services.Workflow.WorkflowFactoryAsync(workflowName);

			UpdateBookingFragment(bookingFragmentId, _provisioningStartDate, DateTime.UtcNow);

			// The culture context is disposed right after StartWorkflow returns, so it covers only
			// the start call.
			using (new WorkflowSystemCultureContext())
			{
				factory.StartWorkflow(
					new[] { new WorkflowArgument("ServiceBookingID", bookingObjectId) },
					new[] { new ObjectReference { ObjectId = bookingObjectId, TypeId = PortalConsts.ServiceBookingTypeID, Type = Valnonex.ServiceRepository.Contracts.ObjectType.Instance } });
			}
		}

		[Obsolete("Legacy WF Engine was removed")]
		static void StartProvisioningWorkflow(string workflowName, Guid orderID, ProvisioningAction action, Guid bookingId,
			Guid bookingObjId, Guid configurationFormObjID, Guid sspFormObjID, Guid orderRecipient, Guid targetObjID,
			ServiceProvisioningMode uninstallationMode, ServiceProvisioningMode repairMode)
		{
			// Don't create Uninstallation process if it's not possible due to config settings
			bool IsUninstallation = action == ProvisioningAction.Uninstallation && uninstallationMode == ServiceProvisioningMode.NotSupported;
			// Don't create Repair process if it's not possible due to config settings
			bool IsRepair = action == ProvisioningAction.Repair && repairMode == ServiceProvisioningMode.NotSupported;

			if (IsUninstallation || IsRepair)
			{
				var serviceName = SPS.DataLayer.DataReader.ClassReader.GetValue("SVCServiceBookingClassBase", bookingId, "ServiceName").ToString();
				var message = $"Provisioning workflow '{workflowName}' has failed for Service '{serviceName}'(BookingID = '{bookingId}') because '{action}' is not supported";
				LogHelper.WriteFormat(LogType.ERROR, message);
				ProvisioningStateHelper.SetBookingProvisioningState(bookingId, BookingProvisioningStatus.Error);
			}
			else
			{
				var initParameters = new Dictionary<string, object>
				{
					{"InitiatorObjectID", bookingObjId},
					{"InitiatorTypeID"  , PortalConsts.ServiceBookingTypeID},
					{"Action"           , (int)action},
					{"OrderObjectID"    , orderID},
					{"BookingID"        , bookingId},
					{"OrderRecipient"   , orderRecipient},
					{"CustomFormObjectID"   , sspFormObjID },
					{"ConfigurationFormObjectID"   , configurationFormObjID},
					{"TargetObjectID"    , targetObjID},
				};

				LogHelper.WriteFormat(LogType.INFO, "Creating Provisioning workflow (name = {0}) for Booking (Object ID = {1})", workflowName, bookingObjId);
				UpdateBookingFragment(bookingId, _provisioningStartDate, DateTime.UtcNow);
				try
				{
					ServiceLocator.Current.GetInstance<IWorkflowEngine>().CreateWorkflowAsync(workflowName, initParameters);
				}
				catch
				{
					ProvisioningStateHelper.SetBookingProvisioningState(bookingId, BookingProvisioningStatus.Error);
					throw;
				}
				LogHelper.WriteFormat(LogType.INFO, "Provisioning workflow created, name = {0}", workflowName);
			}
		}

		/// <summary>
		/// Builds provider-to-subscriber edges from three sources: combined-service relations
		/// between sibling bookings, TargetBookingID links and parent-sourced targets. It then
		/// propagates each parent's providers down to the parent's children.
		/// </summary>
		static Digraph GetBookingDependencies(Guid orderObjID, Guid[] parentBookingIDs)
		{
			var dependencies = new Digraph();
			var fragmentRequestList = new FragmentRequestList();

			var relationTypeId = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSArticleGroupClassArticle2SPSArticleGroupClassArticle");
			// Each parent gets its own result table, so all queries load in one
			// FragmentRequestList round trip.
			for (var i = 0; i < parentBookingIDs.Length; i++)
			{
				var parentBookingId = parentBookingIDs[i];
				// Example: i = 3 gives "Relation03"; at 100 or more the name simply grows to three
				// digits and stays unique.
				var selectTableName = $"Relation{i:D2}";
				fragmentRequestList.Add(new FragmentRequestBase(
					relationTypeId, ColumnSelectOption.Dql,
					$@"ID,
							TargetSubscribersServices.TargetSourceType AS TargetSource,
							SUBQUERY(
									SVCServiceBookingClassBase AS B, B.ID,
									B.Order.[Expression-ObjectID] = '{orderObjID}'
										AND B.=Service = base.TargetProvidingServices.=Article
										AND B.=ParentBooking = '{parentBookingId}'
										AND B.=ParentBooking.Service = base.TargetProvidingServices.T(SPSArticleClassBase).ID
								) AS ProviderBooking,
							SUBQUERY(
									SVCServiceBookingClassBase AS B, B.ID,
									B.Order.[Expression-ObjectID] = '{orderObjID}'
										AND B.=Service = base.TargetSubscribersServices.=Article
										AND B.=ParentBooking = '{parentBookingId}'
										AND B.=ParentBooking.Service = base.TargetSubscribersServices.T(SPSArticleClassBase).ID
								) AS SubscriberBooking")
				{
					Where = $@"EXISTS(SUBQUERY(
											SVCServiceBookingClassBase AS B, B.ID,
											B.Order.[Expression-ObjectID] = '{orderObjID}'
												AND B.=ParentBooking = '{parentBookingId}'
												AND B.ParentBooking.Service.ID = base.TargetProvidingServices.T(SPSArticleClassBase).ID
												AND B.ParentBooking.Service.ID = base.TargetSubscribersServices.T(SPSArticleClassBase).ID
												AND (B.Service = base.TargetProvidingServices.Article
													OR B.Service = base.TargetSubscribersServices.Article)
										))",
					SelectTableName = selectTableName
				});
			}

			fragmentRequestList.Load();

			foreach (DataTable table in fragmentRequestList.ListDataSet.Tables)
			{
				foreach (DataRow row in table.Rows)
				{
					// An edge is added only when both the providing and the subscribing sibling
					// booking exist in this order.
					if (row.Field<Guid?>("ProviderBooking") is Guid providerBookingID
						&& row.Field<Guid?>("SubscriberBooking") is Guid subscriberBookingID)
					{
						dependencies.AddEdge(providerBookingID, subscriberBookingID);
					}
				}
			}

			var dataTable = FragmentRequestBase.SimpleLoad(
				PortalConsts.ServiceBookingClassBaseID,
				@"ID, ParentBooking, TargetBookingID,
							SUBQUERY(
									SPSArticleGroupClassArticle AS E, E.TargetSourceType,
									E.T(SPSArticleClassBase).=ID = base.=ParentBooking.Service
										AND E.=Article = base.=Service
								) AS TargetSource",
				$"Order.[Expression-ObjectId] = '{orderObjID}' AND (ParentBooking IS NOT NULL OR TargetBookingID IS NOT NULL)");

			// Maps each child booking to its parent (Guid.Empty when it has none); the ContainsKey
			// check keeps the first row when a booking appears more than once.
			var parentBookings = new Dictionary<Guid, Guid>();
			foreach (DataRow row in dataTable.Rows)
			{
				var bookingId = row.Field<Guid>(_id);
				var parentBookingId = row.Field<Guid?>(_parentBooking);
				if (!parentBookings.ContainsKey(bookingId))
				{
					parentBookings.Add(bookingId, parentBookingId ?? Guid.Empty);
				}

				var targetBookingId = row.Field<Guid?>("TargetBookingID");
				var targetSource = row.Field<int?>("TargetSource");

				var relParentBookingId = ConvertHelper.ParseGuid(row["TargetBookingId"], Guid.Empty);
				var relBookingId = ConvertHelper.ParseGuid(row[_id], Guid.Empty);
				if (relParentBookingId != Guid.Empty)
				{
					dependencies.AddEdge(relParentBookingId, relBookingId);
				}

				// A booking taking its target from another booking waits for that booking.
				if (targetBookingId.HasValue)
				{
					dependencies.AddEdge(targetBookingId.Value, bookingId);
				}

				// When the relation sources the target from the parent booking, the child waits
				// for its parent.
				if (parentBookingId.HasValue && targetSource == (int)ServiceSetTargetSourceType.ParentBooking)
				{
					dependencies.AddEdge(parentBookingId.Value, bookingId);
				}
			}

			// child bookings depend on the providers of their parent booking
			foreach (var parentBookingId in parentBookingIDs)
			{
				// A parent without providers adds nothing to its children.
				var parentBookingInboundIDs = dependencies.GetInbounds(parentBookingId);
				if (!parentBookingInboundIDs.Any())
				{
					continue;
				}

				var childBookingIDs = parentBookings
					.Where(b => b.Value == parentBookingId)
					.Select(b => b.Key)
					.ToArray();

				if (childBookingIDs.Length == 0)
				{
					continue;
				}

				// Every provider of the parent gets an edge to every child. Example: parent P with
				// provider X and children C1, C2 adds X→C1 and X→C2.
				foreach (var childID in parentBookingInboundIDs)
				{
					foreach (var parentID in childBookingIDs)
					{
						dependencies.AddEdge(childID, parentID);
					}
				}
			}

			return dependencies;
		}

		/// <summary>
		/// The state is written first so the reload below sees this booking with a status other
		/// than NotSet, which IsSuitableProvider requires of a provider.
		/// </summary>
		public static void CompleteBookingProvisioningWorkflow(Guid bookingId, BookingProvisioningStatus state)
		{
			ProvisioningStateHelper.SetBookingProvisioningState(bookingId, state);

			// The condition selects every approved booking of the order that contains bookingId,
			// not only that booking.
			var dataTable = FragmentRequestBase.SimpleLoad(
				PortalConsts.ServiceBookingClassBaseID,
				@"ID, Order.[Expression-ObjectID] as OrderObjID, ProvisioningStarted, ProvisioningStatus, Instance.T(SPSTargetingClassTarget).ID as InstanceID,
							Service.ProvisioningProcess As ProvisioningProcess, ParentBooking, Service, ParentBooking.Service AS ParentService, 
							Target, TargetBookingID, ParentBooking.Target As ParentTarget, ParentBooking.ParentBooking.Target AS PPTarget, ParentBooking.ParentBooking.ParentBooking.Target AS PPPTarget,
							Service.TargetType AS TargetType,
							SUBQUERY(SPSArticleGroupClassArticle AS SE, SE.TargetSourceType, SE.Article = base.Service AND SE.T(SPSArticleClassBase).ID = base.ParentBooking.Service) AS TargetSourceType",
				$"(Order.Bookings.ID = '{bookingId}' AND ApprovalStatus = {(int)Valnonex.BizLogic.Common.Contracts.ServiceApprovalStatus.Approved})");

			var provisioningBookingIDs = new List<Guid>();
			var rows = dataTable.Rows.Cast<DataRow>();
			// ToDictionary throws if the same booking ID appears in two rows.
			var orderBookings = rows.Select(BookingData.FromDataRow).ToDictionary(data => data.ID);

			var parentBookingIDs = rows
				.Where(r => !r.IsNull(_parentBooking))
				.Select(r => r.Field<Guid>(_parentBooking))
				.Distinct()
				.ToArray();

			// First throws when no row came back, for example when the order has no approved
			// booking.
			var orderObjID = orderBookings.Values.First().OrderObjID;
			var bookingDependencies = GetBookingDependencies(orderObjID, parentBookingIDs);
			LogHelper.WriteFormat(LogType.DEBUG, bookingDependencies.ToString());

			// provision next parallel and parent bookings
			foreach (var booking in orderBookings)
			{
				var data = booking.Value;
				var inboundIDs = bookingDependencies.GetInbounds(data.ID);
				// TrueForAll is true for a booking with no inbound edges. Such bookings are still
				// filtered by the start checks below.
				if (Array.TrueForAll(inboundIDs, id => IsSuitableProvider(id, data.ID, orderBookings, bookingDependencies)))
				{
					// check whether the target of the target-providing service is set (no matter this booking or parent)
					if (data.TargetID == null && data.TargetType != null && data.TargetType.Value != ServiceTargetType.NotTarget)
					{
						SetBookingTarget(data, orderBookings, inboundIDs);
					}

					// Only bookings not flagged as started, with no status yet and with a
					// provisioning process, are started.
					if (!data.ProvisioningStarted
						&& data.ProvisioningStatus == BookingProvisioningStatus.NotSet
						&& data.ProvisioningProcess != null && data.ProvisioningProcess != Guid.Empty)
					{
						provisioningBookingIDs.Add(data.ID);
					}
				}
			}

			StartProvisioningForBookings(provisioningBookingIDs);
		}

		/// <summary>
		/// A non-default target source set on a parent relation takes precedence over
		/// TargetBookingID; a booking with neither gets no target here.
		/// </summary>
		private static void SetBookingTarget(BookingData data, IDictionary<Guid, BookingData> orderBookings, Guid[] providerIDs)
		{
			if (data.ParentBooking != null && data.TargetSourceType != null && data.TargetSourceType.Value != ServiceSetTargetSourceType.Default)
			{
				switch (data.TargetSourceType.Value)
				{
					case ServiceSetTargetSourceType.ParentBooking:
						if (data.ParentTargetID != null)
						{
							LogHelper.WriteFormat(LogType.DEBUG, "Setting parent target (TID='{0}') for booking (ID='{1}')",
								data.ParentTargetID.Value, data.ID);
							UpdateBookingFragment(data.ID, _target, data.ParentTargetID.Value);
						}
						else
						{
							LogHelper.WriteFormat(LogType.ERROR, "The Target for Service Booking (Service (ID = {0}) configured in Combined Service (ID = {1})) which configured to take Target from Parent Service Set booking, could not be set as the Parent service has neither Provisioning Process defined nor Target defined.", data.ServiceID, data.ParentServiceID);
						}
						break;
					case ServiceSetTargetSourceType.AnotherSetBooking:
						// Instance targets of all providers are tried first, then their plain
						// targets; Any stops at the first booking whose target was written.
						if (!(providerIDs.Any(id => SetTargetFromProvidingBooking(data.ID, id, orderBookings, false))
							|| providerIDs.Any(id => SetTargetFromProvidingBooking(data.ID, id, orderBookings, true))))
						{
							LogHelper.WriteFormat(LogType.ERROR, "The Target for Service Booking (Service (ID = {0}) configured in Combined Service (ID = {1})) which configuredto take Target from another service booking, could not be set as the referenced service booking has neither Instance nor Target defined.", data.ServiceID, data.ParentServiceID);
						}
						break;
				}
			}
			else if (data.TargetBookingID.HasValue)
			{
				// A TargetBookingID link takes only the referenced booking's instance, never its
				// target.
				if (!SetTargetFromProvidingBooking(data.ID, data.TargetBookingID.Value, orderBookings, false))
				{
					LogHelper.WriteFormat(LogType.ERROR, "The Target for Service Booking (Service (ID = {0}) configured in Combined Service (ID = {1})) which configuredto take Target from another service booking (ID = {2}), could not be set as the referenced service booking has no Instance defined.", data.ServiceID, data.ParentServiceID, data.TargetBookingID.Value);
				}
			}
		}

		/// <summary>
		/// Returns true only when a target was written. A providing booking outside the loaded
		/// order or with a null value yields false. useTarget selects TargetID instead of
		/// InstanceTargetID.
		/// </summary>
		private static bool SetTargetFromProvidingBooking(Guid targetBookingID, Guid providingBookingID, IDictionary<Guid, BookingData> orderBookings, bool useTarget)
		{
			if (orderBookings.TryGetValue(providingBookingID, out var subscribingBooking))
			{
				LogHelper.WriteFormat(LogType.DEBUG, "Providing booking found: ID = '{0}'", subscribingBooking.ID);
				var providingTarget = useTarget ? subscribingBooking.TargetID : subscribingBooking.InstanceTargetID;
				if (providingTarget != null)
				{
					LogHelper.WriteFormat(LogType.DEBUG,
						"Setting dependency target (TID='{0}') for booking (ID='{1}') from booking (ID='{2}'): {3}",
						providingTarget.Value, targetBookingID, providingBookingID, useTarget ? "target" : "instance");
					UpdateBookingFragment(targetBookingID, _target, providingTarget.Value);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads a fragment holding only the given column, sets it and saves it; each call is one
		/// read and one write.
		/// </summary>
		private static void UpdateBookingFragment(Guid fragmentID, string columnName, object value)
		{
			var fragment = FragmentRequest.GetSPSFragment(PortalConsts.ServiceBookingClassBaseID, fragmentID, columnName);
			fragment[columnName] = value;
			fragment.Update();
		}

		/// <summary>
		/// A provider qualifies only if both bookings are in the loaded set and the provider
		/// already has a status. It must also be the subscriber's TargetBookingID, a sibling, the
		/// subscriber's parent or a provider of that parent. An inbound booking outside the loaded
		/// set makes TrueForAll fail, so the subscriber is not started in that pass.
		/// </summary>
		private static bool IsSuitableProvider(Guid providerId, Guid subscriberId, IDictionary<Guid, BookingData> bookings, Digraph bookingDependencies)
		{
			if (bookings.ContainsKey(providerId) && bookings.ContainsKey(subscriberId))
			{
				var provider = bookings[providerId];
				var subscriber = bookings[subscriberId];

				var providerParentID = provider.ParentBooking;
				var subscriberParentID = subscriber.ParentBooking;

				return provider.ProvisioningStatus != BookingProvisioningStatus.NotSet 
					&& (providerId == subscriber.TargetBookingID // instance=target
					|| (subscriberParentID != null && (
						(providerParentID != null && providerParentID.Value == subscriberParentID.Value) // siblings
						|| providerId == subscriberParentID.Value // parent=container
						|| bookingDependencies.GetInbounds(subscriberParentID.GetValueOrDefault()).Contains(providerId) // providing bookings assigned to the parent (ignore subscribing bookings assigned to the parent)
						)));
			}

			return false;
		}

		/// <summary>
		/// Copies any collection, here the HashSet of parent IDs, into an array of exactly Count
		/// elements.
		/// </summary>
		private static T[] ToArray<T>(ICollection<T> collection)
		{
			var size = collection.Count;
			var array = new T[size];
			collection.CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Snapshot of one row of the CompleteBookingProvisioningWorkflow query. ID, Service,
		/// OrderObjID, ProvisioningStarted and ProvisioningStatus are read as non-nullable, so
		/// Field throws if any of them is DBNull.
		/// </summary>
		private class BookingData
		{
			public Guid ID { get; private set; }
			public Guid ServiceID {get; private set; }
			public Guid OrderObjID { get; private set; }
			public bool ProvisioningStarted { get; private set; }
			public BookingProvisioningStatus ProvisioningStatus { get; private set; }
			public Guid? InstanceTargetID { get; private set; }
			public Guid? ProvisioningProcess { get; private set; }

			public Guid? ParentBooking { get; private set; }
			public Guid? ParentServiceID { get; private set; }
			public Guid? TargetID { get; private set; }
			public Guid? ParentTargetID { get; private set; }
			public ServiceTargetType? TargetType { get; private set; }
			public ServiceSetTargetSourceType? TargetSourceType { get; private set; }
			public Guid? TargetBookingID { get; private set; }
			public static BookingData FromDataRow(DataRow row)
			{
				var data = new BookingData {
					ID = row.Field<Guid>(_id),
					ServiceID = row.Field<Guid>("Service"),
					OrderObjID = row.Field<Guid>("OrderObjID"),
					ProvisioningStarted = row.Field<int>(_provisioningStarted) == 1,
					ProvisioningStatus = (BookingProvisioningStatus)row.Field<int>("ProvisioningStatus"),
					InstanceTargetID = row.Field<Guid?>("InstanceID"),
					ProvisioningProcess = row.Field<Guid?>("ProvisioningProcess"),

					ParentBooking = row.Field<Guid?>(_parentBooking),
					TargetID = row.Field<Guid?>(_target),
					ParentServiceID = row.Field<Guid?>("ParentService"),
				};

				var parentTargetID = row.Field<Guid?>("ParentTarget");
				// Falls back through up to three ancestor levels. Example: ParentTarget null and
				// PPTarget set gives the grandparent's target; all three null leaves
				// ParentTargetID null.
				data.ParentTargetID = parentTargetID ?? row.Field<Guid?>("PPTarget") ?? row.Field<Guid?>("PPPTarget");

				data.TargetType = row.Field<ServiceTargetType?>("TargetType");
				data.TargetSourceType = row.Field<ServiceSetTargetSourceType?>("TargetSourceType");
				data.TargetBookingID = row.Field<Guid?>("TargetBookingID");

				return data;
			}
		}
	}
	#endregion






}
