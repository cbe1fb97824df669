/*
 * Builds the progress display for an order or a service booking as a chain of steps: submitted,
 * approval, provisioning, acceptance and fulfilled. Each public entry point loads the order or
 * booking row and works out approval, provisioning and acceptance statuses. It passes them to
 * BuildInitialProgressChain, which always returns a five-item array: 0 submitted, 1 approval, 2
 * provisioning, 3 acceptance, 4 fulfilled. BuildApprovalProgressItems then fills the approval
 * item's children from approval task rows. The provisioning item gets children from visualization
 * steps, a tracked workflow process or a single branch item, and items 2 and 4 get dates taken
 * from the bookings. Pickup images and icons are loaded once into static fields and reused across
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using Valnonex.ServiceRepository.BizLogic.Components;
using talnerex.Portal.Common.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Security;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Hosting.Contracts;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using static talnerex.SPS.DataLayer.SPSDataEngineSchemaReader;

namespace talnerex.Portal.BizLayer.Components
{
  /// <summary>
  /// This class helps to cover the Order Progress
  /// </summary>
  public class OrderProgress
  {
    /// <summary>
    /// Logger
    /// </summary>
    public static readonly Valnonex.Common.ILog Log = Valnonex.Common.LogFactory.GetLog("OrderProgress");

    /// <summary>
    /// Static caches filled on first read through the properties below and kept for the lifetime of
    /// the process, so later pickup changes are not seen until restart.
    /// </summary>
    private static PickupValue[] _orderStatePickupValues;
    private static PickupValue[] _bookingAcceptancePickupValues;

    private static PickupValue[] OrderStatePickupValues
    {
      get
      {
        if (_orderStatePickupValues == null)
        {
          // Loads the object status pickup restricted by the filter shown; entries are later
          // looked up by OrderState value to pick step images and icons.
          _orderStatePickupValues = GetPickupValues("SPSCommonPickupObjectStatus", "StateGroup = 14");
        }
        return _orderStatePickupValues;
      }
    }

    private static PickupValue[] BookingAcceptancePickupValues
    {
      get
      {
        if (_bookingAcceptancePickupValues == null)
        {
          // Only the first row of this set is used, as the acceptance step's image and icon.
          _bookingAcceptancePickupValues = GetPickupValues("SVCServiceBookingPickupAcceptanceStatus", string.Empty);
        }
        return _bookingAcceptancePickupValues;
      }
    }

    /// <summary>
    /// Resource lookup keyed by this type, so every id used with it must exist in OrderProgress's
    /// resources.
    /// </summary>
    private static string GetPageString(string id)
    {
      return Valnonex.Resources.GRM.GetString(typeof(OrderProgress), id);
    }

    /// <summary>
    /// Builds the progress chain for a given order.
    /// </summary>
    /// <param name="orderId">The order id.</param>
    /// <returns></returns>
    internal static List<BookingProgress> BuildProgressChainForBookings(Guid orderId)
    {
      // Display expression of the user class; it is spliced into the column list as Requestor[...]
      // and Consumer[...] so that names come back already formatted.
      var displayExpression = ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");

      // The column aliases here are the ones read later by BuildProgressChainForBooking(DataRow),
      // BuildInitialProgressChain and GetBookingDeliveryTime, so a renamed alias must be changed
      // in those readers too.
      var columns = string.Format(@"Service.ProvisioningProcess As ProvisioningProcess,
										Service.MinDeliveryTime AS MinDeliveryTime, Service.MinDeliveryTimeUnit AS MinDeliveryTimeUnit,
										Service.MaxDeliveryTime AS MaxDeliveryTime, Service.MaxDeliveryTimeUnit AS MaxDeliveryTimeUnit,
										CreatedDate, ApprovalStatus, ProvisioningStartDate, ProvisioningStatus, ProvisionedDate, AcceptedDate,
										Order as OrderID, Order.SubmittedDate As SubmittedDate, Order.Requestor[{0}] As RequestorName, 
										Consumer[{0}] As RecipientName, VisualizationStep, AcceptanceStatus, ProvisioningWorkflowID,[Expression-ObjectID] as ID", displayExpression);

      // The order id is formatted straight into the filter text, so it must be a real Guid value.
      var filters = $"Order.[Expression-ObjectID] = '{orderId}'";


      //Retrieve from archive cube so we'll take objects which are archived
      DataTable archiveData;
      // The same query runs once under the archive context and once under the live context, so
      // bookings that have been archived are also returned; each scope ends when its using block
      // closes.
      using (new SchemaContextScope(ArchiveContext.Archive))
      {
        archiveData = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, columns, filters);
      }

      // Live rows are loaded second, which places them after the archive rows in the union below.
      DataTable liveData;
      using (new SchemaContextScope(ArchiveContext.Live))
      {
        liveData = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceBookingClassBaseID, columns, filters);
      }

      //Now, remove potential duplicates
      var result = new List<BookingProgress>();

      // DataRow does not override Equals, so Union treats rows from the two tables as distinct
      // even when they hold the same booking. Duplicates are removed by the ID check below
      // instead, and the archived row is the one kept when a booking appears in both tables.
      foreach (DataRow bookingRow in archiveData.Rows.Cast<DataRow>().Union(liveData.Rows.Cast<DataRow>()))
      {
        // Linear search over the bookings already added; a booking ID already present is skipped.
        if (!result.Any(i => i.BookingId == bookingRow.Field<Guid>("ID")))
        {
          result.Add(new BookingProgress()
          {
            BookingId = bookingRow.Field<Guid>("ID"),
            ProgressChain = BuildProgressChainForBooking(bookingRow)
          });
        }
      }

      // One entry per distinct booking, each with its own five-item chain.
      return result;
    }

    /// <summary>
    /// Builds the progress chain for a given booking.
    /// </summary>
    /// <param name="bookingId">The booking id.</param>
    /// <returns></returns>
    internal static ProgressChainItem[] BuildProgressChainForBooking(Guid bookingId)
    {

      // Same display expression and column list as the order variant, because the shared DataRow
      // overload reads these aliases.
      var displayExpression = ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");

      var bookingData = FragmentRequestBase.SimpleLoad(
          PortalConsts.ServiceBookingClassBaseID,
          string.Format(@"Service.ProvisioningProcess As ProvisioningProcess,
											Service.MinDeliveryTime AS MinDeliveryTime, Service.MinDeliveryTimeUnit AS MinDeliveryTimeUnit,
											Service.MaxDeliveryTime AS MaxDeliveryTime, Service.MaxDeliveryTimeUnit AS MaxDeliveryTimeUnit,
											CreatedDate, ApprovalStatus, ProvisioningStartDate, ProvisioningStatus, ProvisionedDate, AcceptedDate,
											Order as OrderID, Order.SubmittedDate As SubmittedDate, Order.Requestor[{0}] As RequestorName, 
											Consumer[{0}] As RecipientName, VisualizationStep, AcceptanceStatus, ProvisioningWorkflowID, [Expression-ObjectID] as ID", displayExpression),
          string.Format(@"[Expression-ObjectID] = '{0}'", bookingId));

      // An unknown booking id throws instead of returning an empty chain.
      if (bookingData.Rows.Count == 0)
        throw new ArgumentException(string.Format("Service Booking with object ID {0} is not found", bookingId), nameof(bookingId));

      // Only the first row is used; the filter is on the object ID.
      var bookingRow = bookingData.Rows[0];

      return BuildProgressChainForBooking(bookingRow);
    }

    /// <summary>
    /// Builds one booking's chain from a row holding the columns listed above. The three status
    /// columns must hold values, because a DBNull would fail the enum casts.
    /// </summary>
    private static ProgressChainItem[] BuildProgressChainForBooking(DataRow bookingRow)
    {
      var provisioningStatus = (BookingProvisioningStatus)bookingRow["ProvisioningStatus"];
      var approvalStatus = (BookingApprovalStatus)bookingRow["ApprovalStatus"];
      var acceptanceStatus = (BookingAcceptanceStatus)bookingRow["AcceptanceStatus"];

      // Statuses come straight from the booking row here, while the order variant derives them
      // from the order state.
      ProgressChainItem[] result = BuildInitialProgressChain(approvalStatus, provisioningStatus, acceptanceStatus, bookingRow);

      //Build approval items
      ProgressChainItem approvalChain = result[1];

      // Passing Guid.Empty as the order id makes BuildApprovalProgressItems filter approval tasks
      // by this booking.
      BuildApprovalProgressItems(Guid.Empty, (Guid)bookingRow["ID"], approvalStatus, approvalChain);
      // Must run after BuildApprovalProgressItems, which sets the AutomaticallyApproved flag that
      // this call reads.
      InitAutoApprovalStep(approvalStatus, approvalChain);

      //Build provision chain
      var provisionedStep = result[2];

      DateTime provisionedDate;
      // A DBNull provisioned date fails the type test, so the step keeps no date.
      if (bookingRow["ProvisionedDate"] is DateTime)
      {
        provisionedDate = (DateTime)bookingRow["ProvisionedDate"];
        provisionedStep.CreatedDate = provisionedDate;
      }
      DateTime acceptedDate;
      // The accepted date is shown only once the booking is fulfilled, and it goes on the
      // fulfilled item (index 4), not on the acceptance item.
      if (bookingRow["AcceptedDate"] is DateTime &&
         acceptanceStatus == BookingAcceptanceStatus.FulFilled)
      {
        acceptedDate = (DateTime)bookingRow["AcceptedDate"];
        result[4].CreatedDate = acceptedDate;
      }

      // Provisioning sub-steps and the delivery estimate are built only while the booking is
      // approved and provisioning is still pending.
      if (approvalStatus == BookingApprovalStatus.Approved
          && provisioningStatus == BookingProvisioningStatus.Pending)
      {
        int? visualizationStep = bookingRow.Field<int?>("VisualizationStep");
        var provWorkflowId = bookingRow.Field<Guid?>("ProvisioningWorkflowID");
        // A stored visualization step takes precedence; the workflow instance is used only when
        // the step is null.
        if (visualizationStep != null)
        {
          var step = (int)visualizationStep;

          // A negative stored step is replaced by the step of the newest booking for the same
          // provisioning process, or by -1 when no such booking has one.
          if (step < 0 && provisioningStatus == BookingProvisioningStatus.Pending && bookingRow["ProvisioningProcess"] is Guid)
          {
            step = FindVisualizationStepForProvisioningProcess((Guid)bookingRow["ProvisioningProcess"]);
          }

          // A step that is still negative leaves the provisioning item without children.
          if (step >= 0)
          {
            provisionedStep.ChildItems = BuildProvisioningChain(step, provisioningStatus);
          }
        }
        else if (provWorkflowId != null)
        {
          // Maps the workflow instance to its process object; Guid.Empty means no process was
          // found, and the step then gets no children.
          Guid workflowProcessId = GetProcessIdFromWorkflowInstaceId(provWorkflowId.Value);
          if (workflowProcessId != Guid.Empty)
          {
            provisionedStep.ChildItems = BuildProgressChainForProcess(workflowProcessId, provisioningStatus);
          }
        }

        // Set even when no sub-chain was built. It is an empty string when there is no process, no
        // start date or no positive delivery time.
        provisionedStep.Description = GetBookingDeliveryTime(bookingRow);
      }

      return result;
    }

    /// <summary>
    /// Builds the progress chain for a given order.
    /// </summary>
    /// <param name="orderId">The order id.</param>
    /// <returns></returns>
    internal static ProgressChainItem[] BuildProgressChainForOrder(Guid orderId)
    {
      // The HasApprovedBookings subquery yields 1 when at least one booking of the order has the
      // Approved status, otherwise 0.
      var displayExpression = ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");

      DataTable dataOrder = FragmentRequestBase.SimpleLoad(
          PortalConsts.OrderClassBaseID,
          string.Format(@"[Expression-ObjectID] as OrderID, T(SPSCommonClassBase).State As State, 
					SubmittedDate, Requestor[{0}] As RequestorName, RequestFor[{0}] as RecipientName,
					CASE WHEN EXISTS(SubQuery(SVCServiceBookingClassBase as book, book.ID, book.Order = base.ID and book.ApprovalStatus = {1})) THEN 1 ELSE 0 END as HasApprovedBookings", displayExpression, (int)BookingApprovalStatus.Approved),
          string.Format(@"[Expression-ObjectID] = '{0}'", orderId));

      if (dataOrder.Rows.Count == 0)
        throw new ArgumentException(string.Format("Order with object ID {0} is not found", orderId), nameof(orderId));

      DataRow orderRow = dataOrder.Rows[0];
      var orderState = (OrderState)orderRow["State"];
      // ParseInt falls back to 0, so a null or unreadable value counts as having no approved
      // bookings.
      var hasApprovedBookings = ConvertHelper.ParseInt(orderRow["HasApprovedBookings"], 0) == 1;


      BookingApprovalStatus approvalStatus = BookingApprovalStatus.None;

      // Explicit cases take precedence over the numeric test in default. For example,
      // ProvisioningSkipped with one approved booking gives Approved, and with none gives
      // AllBookingsRejected. Any other state whose numeric value is at or above Approved counts as
      // approved, so this relies on the enum's value order.
      switch (orderState)
      {
        case OrderState.Canceled:
          approvalStatus = BookingApprovalStatus.Canceled;
          break;
        case OrderState.Declined:
          approvalStatus = BookingApprovalStatus.Denied;
          break;
        case OrderState.ProvisioningSkipped:
          approvalStatus = hasApprovedBookings ? BookingApprovalStatus.Approved : BookingApprovalStatus.AllBookingsRejected;
          break;
        default:
          if ((int)orderState >= (int)OrderState.Approved)
            approvalStatus = BookingApprovalStatus.Approved;
          break;
      }

      //Provisioning status is not calculated but stored on the order. 
      //It is set by a workflow Template that queries bookings
      var provisioningStatus = BookingProvisioningStatus.Pending;
      // ProvisioningFailed, Canceled and ProvisioningSkipped are tested before the >= Provisioned
      // comparison, so they take effect whatever their numeric position. States below Provisioned
      // that are not listed stay Pending.
      if (orderState == OrderState.ProvisioningFailed)
        provisioningStatus = BookingProvisioningStatus.Failed;
      else if (orderState == OrderState.Canceled || orderState == OrderState.ProvisioningSkipped)
        provisioningStatus = BookingProvisioningStatus.Rejected;
      else if (orderState >= OrderState.Provisioned)
        provisioningStatus = BookingProvisioningStatus.Provisioned;
      else if (orderState == OrderState.Declined) //Always not provisionate
        provisioningStatus = BookingProvisioningStatus.Rejected;

      // FulfillmentFailed sets Failed first. Because FulfillmentFailed matches neither test that
      // follows, Failed is kept, and any other unlisted state stays Pending.
      BookingAcceptanceStatus acceptanceStatus = BookingAcceptanceStatus.Pending;

      if (orderState == OrderState.FulfillmentFailed)
        acceptanceStatus = BookingAcceptanceStatus.Failed;

      if (orderState == OrderState.Canceled
        || orderState == OrderState.Declined
        || orderState == OrderState.ProvisioningSkipped
        || orderState == OrderState.ProvisioningFailed)
        acceptanceStatus = BookingAcceptanceStatus.Canceled;
      else if (orderState == OrderState.Fulfilled)
        acceptanceStatus = BookingAcceptanceStatus.FulFilled;

      // The order row has no CreatedDate column, which is fine because its OrderID is always
      // filled and that column is then not read.
      ProgressChainItem[] result = BuildInitialProgressChain(approvalStatus, provisioningStatus, acceptanceStatus, orderRow);

      //Build approval items
      ProgressChainItem approvalChain = result[1];

      // A non-empty order id makes approval tasks load for the whole order rather than for one
      // booking.
      BuildApprovalProgressItems(orderId, Guid.Empty, approvalStatus, approvalChain);
      InitAutoApprovalStep(approvalStatus, approvalChain);

      // Provisioning children and the aggregated dates are only produced for orders that count as
      // approved.
      if (approvalStatus == BookingApprovalStatus.Approved)
      {
        //Build provision chain
        ProgressChainItem provisionedStep = result[2];

        // Loads every booking of the order, sorted by visualization step in ascending order.
        FragmentRequestBase dataRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.All, @"ID, VisualizationStep, ProvisioningWorkflowId, ProvisionedDate, AcceptedDate")
        {
          Where = string.Format(@"Order.[Expression-ObjectID] = '{0}'", orderId)
        };
        dataRequest.AddExtension(new FragmentRequestExtensionOrdered(pageSize: 0, startFrom: 0, new[]
        {
          "VisualizationStep", "ASC"
        }));
        dataRequest.Load();

        DataRowCollection rows = dataRequest.DataSet.Tables[0].Rows;
        object value;

        // With exactly one booking, its own step or workflow drives the sub-chain. With zero or
        // several bookings, a single service-specific branch item is shown instead.
        if (rows.Count == 1)
        {
          value = rows[0]["VisualizationStep"];
          int step;
          // A stored integer step is preferred; the workflow instance is only consulted when the
          // step is DBNull.
          if (value is int)
          {
            step = (int)value;

            provisionedStep.ChildItems = BuildProvisioningChain(step, provisioningStatus);
          }
          else
          {
            value = rows[0]["ProvisioningWorkflowID"];

            Guid workflowInstance;
            if (value is Guid)
            {
              workflowInstance = (Guid)value;
              Guid workflowProcessId = GetProcessIdFromWorkflowInstaceId(workflowInstance);
              if (workflowProcessId != Guid.Empty)
              {
                provisionedStep.ChildItems = BuildProgressChainForProcess(workflowProcessId, provisioningStatus);
                // Returning here skips the provisioned and accepted date aggregation below; every
                // other path falls through to it.
                return result;
              }
            }
          }
        }
        else
        {
          ProgressChainItem item = new ProgressChainItem();
          item.ImageSkinID = "imageServiceSpecific";
          item.ImageUrl = "/WM/Images/icons/64x64/branch.png";
          item.Title = GetPageString("Progress.Provisioning.ServiceSpecificTitle");
          item.Text1 = GetPageString("Progress.Approval.ServiceSpecific");

          provisionedStep.ChildItems = new ProgressChainItem[] { item };
        }

        // Takes the latest provisioned date and the latest accepted date across all bookings, with
        // DateTime.MinValue meaning none was found. For example, bookings provisioned at 10:00 and
        // 12:00 give 12:00 on the provisioning item.
        if (provisioningStatus != BookingProvisioningStatus.Pending)
        {
          DateTime lastAcceptedDate = DateTime.MinValue;
          DateTime lastProvisionedDate = DateTime.MinValue;
          foreach (DataRow dr in rows)
          {
            value = dr["ProvisionedDate"];
            if (value is DateTime)
            {
              DateTime provisionedDate = (DateTime)value;
              if (provisionedDate > lastProvisionedDate)
              {
                lastProvisionedDate = provisionedDate;
              }
            }

            value = dr["AcceptedDate"];
            if (value is DateTime)
            {
              DateTime acceptedDate = (DateTime)value;
              if (acceptedDate > lastAcceptedDate)
              {
                lastAcceptedDate = acceptedDate;
              }
            }
          }

          if (lastProvisionedDate > DateTime.MinValue)
          {
            provisionedStep.CreatedDate = lastProvisionedDate;
          }

          // As in the booking variant, the accepted date goes on the fulfilled item, and only when
          // the order is fulfilled.
          if (acceptanceStatus == BookingAcceptanceStatus.FulFilled
            && lastAcceptedDate > DateTime.MinValue)
          {
            result[4].CreatedDate = lastAcceptedDate;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Applies only to approved chains. When BuildApprovalProgressItems found no task with a
    /// recipient or role, the decider text and date are cleared and the auto-approval label is
    /// shown.
    /// </summary>
    private static void InitAutoApprovalStep(BookingApprovalStatus approvalStatus, ProgressChainItem approvalStep)
    {
      if (approvalStatus == BookingApprovalStatus.Approved && approvalStep != null)
      {
        // Is this an auto approval step?
        if (approvalStep.AutomaticallyApproved)
        {
          approvalStep.Text1 = string.Empty;
          approvalStep.Text2 = GetPageString("Progress.Approval.AutoApproval");
          approvalStep.CreatedDate = null;
        }
      }
    }

    /// <summary>
    /// Turns the named pickup's rows into value, image and icon entries. An unreadable value
    /// becomes -1 and missing text becomes empty. A null table gives an empty array, so later
    /// FirstOrDefault lookups return null and the ?. accesses yield null images.
    /// </summary>
    private static PickupValue[] GetPickupValues(string pickupName, string filter)
    {
      DataTable dataTable = PickupBroker.Instance.GetPickupDataTable(pickupName, filter, string.Empty);
      return dataTable != null ? dataTable.Select().Select(row => new PickupValue
      {
        Value = ConvertHelper.ParseInt(row["Value"], -1),
        ImageUrl = ConvertHelper.ParseString(row["Image"], string.Empty),
        Icon = ConvertHelper.ParseString(row["Icon"], string.Empty),
      }).ToArray() : new PickupValue[0];
    }

    /// <summary>
    /// Plain holder for one pickup row, matched against OrderState values by the step builders.
    /// </summary>
    private class PickupValue
    {
      public int Value { get; set; }
      public string ImageUrl { get; set; }
      public string Icon { get; set; }
    }

    /// <summary>
    /// Always returns exactly five items, which the callers address by index. orderRow may be an
    /// order row or a booking row; both provide OrderID, RequestorName, SubmittedDate and
    /// RecipientName aliases. When the setting is on and approval was denied, items 2 to 4 become
    /// empty placeholders so the indexes stay valid.
    /// </summary>
    private static ProgressChainItem[] BuildInitialProgressChain(BookingApprovalStatus approvalStatus, BookingProvisioningStatus provisioningStatus, BookingAcceptanceStatus acceptanceStatus, DataRow orderRow)
    {
      bool hideObsoleteSteps = Provider.Settings.GetBoolean("talnerex.SPS.BizLayer.SelfService-hideObsoleteStepsForDeclinedOrders", false) && approvalStatus == BookingApprovalStatus.Denied;

      ProgressChainItem[] result = new ProgressChainItem[5];

      result[0] = new ProgressChainItem
      {
        Title = GetPageString("Progress.Submitted")
      };

      // A row whose OrderID is empty gets the "not available" text and falls back to the row's own
      // CreatedDate for the submitted time.
      Guid Id = ConvertHelper.ParseGuid(orderRow["OrderID"], Guid.Empty);
      result[0].Text1 = Id != Guid.Empty ? orderRow["RequestorName"].ToString() : GetPageString("NotAvailable");
      result[0].CreatedDate = Id != Guid.Empty ? orderRow["SubmittedDate"] as DateTime? : orderRow["CreatedDate"] as DateTime?;
      result[0].ImageSkinID = "imageSubmittedOrder";
      result[0].ImageUrl = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.PendingAssemblyPending)?.ImageUrl;
      result[0].Icon = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.PendingAssemblyPending)?.Icon;

      result[1] = new ProgressChainItem
      {
        Title = GetPageString("Progress.Approval"),
        Text2 = PickupHelper.GetDisplayString("SVCServiceBookingPickupApprovalStatus", (int)approvalStatus),
        ImageSkinID = "imageApprovalStep",
        ImageUrl = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Approved)?.ImageUrl,
        Icon = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Approved)?.Icon
      };

      // None marks approval as the current step; Denied and Canceled mark it failed; other
      // statuses get neither flag.
      switch (approvalStatus)
      {
        case BookingApprovalStatus.None:
          result[1].IsActiveStep = true;
          break;
        case BookingApprovalStatus.Denied:
        case BookingApprovalStatus.Canceled:
          result[1].Failed = true;
          break;
      }

      if (hideObsoleteSteps)
      {
        result[2] = new ProgressChainItem();
        result[3] = new ProgressChainItem();
        result[4] = new ProgressChainItem();
      }
      else
      {
        result[2] = new ProgressChainItem
        {
          Title = GetPageString("Progress.Provisioning"),
          Text2 = PickupHelper.GetDisplayString("SVCServiceBookingPickupProvisioningStatus", (int)provisioningStatus),
          ImageSkinID = "imageProvisioningStep",
          ImageUrl = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Provisioned)?.ImageUrl,
          Icon = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Provisioned)?.Icon
        };

        // Provisioning becomes the current step only after approval while still pending; Failed or
        // Rejected mark it failed.
        if (approvalStatus == BookingApprovalStatus.Approved && provisioningStatus == BookingProvisioningStatus.Pending)
        {
          result[2].IsActiveStep = true;
        }
        else if (provisioningStatus == BookingProvisioningStatus.Failed
                 || provisioningStatus == BookingProvisioningStatus.Rejected)
        {
          result[2].Failed = true;
        }


        // The acceptance image is always the first acceptance pickup entry, whatever the
        // acceptance status.
        result[3] = new ProgressChainItem
        {
          Title = GetPageString("Progress.Acceptance"),
          Text1 = orderRow["RecipientName"].ToString(),
          Text2 = PickupHelper.GetDisplayString("SVCServiceBookingPickupAcceptanceStatus", (int)acceptanceStatus),
          ImageSkinID = "imageAcceptanceStep",
          ImageUrl = BookingAcceptancePickupValues.FirstOrDefault()?.ImageUrl,
          Icon = BookingAcceptancePickupValues.FirstOrDefault()?.Icon
        };

        // Acceptance becomes the current step once provisioning is done and acceptance is still
        // pending.
        if (acceptanceStatus == BookingAcceptanceStatus.Pending && provisioningStatus == BookingProvisioningStatus.Provisioned)
        {
          result[3].IsActiveStep = true;
        }
        else if (acceptanceStatus == BookingAcceptanceStatus.Canceled || acceptanceStatus == BookingAcceptanceStatus.Failed)
        {
          result[3].Failed = true;
        }

        result[4] = new ProgressChainItem();

        string fulfillText, imageSkinName;
        string checkImageUrl = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Fulfilled)?.ImageUrl;
        string checkIcon = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.Fulfilled)?.Icon;
        // FulFilled and Canceled get their own text and image; Canceled reuses the
        // ProvisioningSkipped state image. Every other status shows the pending text.
        switch (acceptanceStatus)
        {
          case BookingAcceptanceStatus.FulFilled:
            fulfillText = GetPageString("Progress.Fulfilled");
            imageSkinName = "imageFulfilledCompleted";
            break;
          case BookingAcceptanceStatus.Canceled:
            fulfillText = PickupHelper.GetDisplayString("SVCServiceBookingPickupAcceptanceStatus", (int)acceptanceStatus);
            imageSkinName = "imageFulfilledCanceled";
            checkImageUrl = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.ProvisioningSkipped)?.ImageUrl;
            checkIcon = OrderStatePickupValues.FirstOrDefault(p => p.Value == (int)OrderState.ProvisioningSkipped)?.Icon;
            break;
          default:
            fulfillText = GetPageString("Progress.Fulfilled.Pending");
            imageSkinName = "imageFulfilledPending";
            break;
        }

        result[4].Title = GetPageString("Progress.Fulfilled");
        result[4].Text1 = fulfillText;
        result[4].ImageSkinID = imageSkinName;
        result[4].ImageUrl = checkImageUrl;
        result[4].Icon = checkIcon;
      }

      return result;
    }

    /// <summary>
    /// Fills the approval item's children and its AutomaticallyApproved flag from approval task
    /// rows. A non-empty orderId selects tasks by order; otherwise bookingId selects them by
    /// booking. On any exception the error is logged and neither property is assigned.
    /// </summary>
    private static void BuildApprovalProgressItems(Guid orderId, Guid bookingId, BookingApprovalStatus approvalStatus, ProgressChainItem approvalChain)
    {
      try
      {
        var result = new List<ProgressChainItem>();
        var approvalStatuses = PickupHelper.GetPickupNames<BookingApprovalStatus>("SVCServiceBookingPickupApprovalStatus");

        var displayExpression = ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");

        var isForOrder = orderId != Guid.Empty;

        // Stays true unless a scanned task row has a recipient or a decider role. With no task
        // rows at all it remains true, which leads to the auto-approval display for approved
        // chains.
        bool automaticApproved = true;

        string filter = isForOrder ? $"Order.[Expression-ObjectID] = '{orderId}'" : $"Bookings.[Expression-ObjectID] = '{bookingId}'";

        // The current user's id is embedded in the query so that CurrentUserApprovalTask is 1 for
        // tasks addressed to that user directly or through membership of the recipient role.
        var userFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

        //We need to retrieve CreatedDate only for user or EmailExternal deciders,
        //for role-based deciders we must retrieve ClosedDate, because CreatedDate can 
        //be a time earlier than the role-decider is aware about a new approval - to illustrate. Let's say:
        //1. approval task is created at 12:00 for the role A deciding USER 1
        //2. USER1 approved at 12:10
        //3. USER2 who is a member of role A (but not aware about a new approval) and he rejects at 13:00 
        //In such a case - the decision of USER1 should be displayed in 12:10, not 12:00.
        DataTable tblApprovals = FragmentRequestBase.SimpleLoad(
            PortalConsts.ApprovalClassBaseID,
          string.Format(@"ApprovalStep, WorkflowStep, T(SPSCommonClassBase).State As State, Recipient[{0}] as DeciderUser,
					Recipient, IsCommonOrderApproval,
					RecipientRole.T(SPSSecurityClassRole).Name As DeciderRole, 
					SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase0] AS R, COUNT(R.*), base.ID = R.ApprovedBookings)  As ApprovedBookingsCount,
					SUBQUERY([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS R, COUNT(R.*), base.ID = R.Bookings)  As BookingsCount,
					CASE WHEN Recipient = '{1}' OR RecipientRole.T(SPSSecurityClassRole).Members.ID = '{1}' THEN 1 ELSE 0 END as CurrentUserApprovalTask, ClosedDate
					", displayExpression, userFragmentId), filter);

        if (tblApprovals.Rows.Count > 0)
        {
          // Rows with IsCommonOrderApproval false feed the commonSingle* and currentUser*
          // variables and hasUserApprovals. Rows with it true feed the single* variables and
          // bookingsCount. In each group, the first positive step and the first workflow step seen
          // are kept.
          bool hasUserApprovals = false;
          var commonSingleApprovalGroupStep = -1;
          var commonSingleApprovalWorkflowStep = Guid.Empty;

          var singleApprovalGroupStep = -1;
          var singleApprovalWorkflowStep = Guid.Empty;
          bool currentCommonUserSingleApprovalTask = false;
          int currentUserSingleApprovalGroupStep = -1;
          Guid currentUserSingleApprovalWorkflowStep = Guid.Empty;
          int bookingsCount = -1;
          int orderActiveApprovalsCount = 0;
          DateTime? lastClosedDate = DateTime.MinValue;
          DateTime closedDate;
          foreach (DataRow row in tblApprovals.Rows)
          {
            var currentUserApprovalTask = ConvertHelper.ParseInt(row["CurrentUserApprovalTask"], 0) == 1;
            var isCommonGroupApproval = ConvertHelper.ParseBool(row["IsCommonOrderApproval"], false);
            var approvalGroupStep = ConvertHelper.ParseInt(row["ApprovalStep"], -1);
            var workflowStep = ConvertHelper.ParseGuid(row["WorkflowStep"], Guid.Empty);
            bool isActive = ConvertHelper.ParseInt(row["State"], 0) == (int)ApprovalTaskState.Active;

            //Find the last closed date and use it as a provisioning step time end if provisioning is not started
            if (isActive == false &&
                approvalChain.IsActiveStep == false &&
                row["ClosedDate"] is DateTime)
            {
              closedDate = (DateTime)row["ClosedDate"];
              if (closedDate > lastClosedDate)
              {
                lastClosedDate = closedDate;
              }
            }

            // Counts active tasks only for orders; for a booking this stays 0.
            if (isForOrder && isActive)
            {
              orderActiveApprovalsCount++;
            }

            if (isCommonGroupApproval == false)
            {
              hasUserApprovals = true;

              // Only steps greater than 0 are recorded, so a 0 or an unreadable -1 never becomes
              // the group step.
              if (commonSingleApprovalGroupStep < 0 && approvalGroupStep > 0)
              {
                commonSingleApprovalGroupStep = approvalGroupStep;
              }

              if (commonSingleApprovalWorkflowStep == Guid.Empty)
              {
                commonSingleApprovalWorkflowStep = workflowStep;
              }

              if (currentUserApprovalTask && isActive)
              {
                currentCommonUserSingleApprovalTask = true;
                currentUserSingleApprovalGroupStep = approvalGroupStep;
                currentUserSingleApprovalWorkflowStep = workflowStep;
              }
            }
            else
            {
              if (singleApprovalGroupStep < 0 && approvalGroupStep > 0)
              {
                singleApprovalGroupStep = approvalGroupStep;
              }

              if (singleApprovalWorkflowStep == Guid.Empty)
              {
                singleApprovalWorkflowStep = workflowStep;
              }

              // Taken from the first common row only; the cast needs a non-null BookingsCount.
              if (bookingsCount < 0)
                bookingsCount = (int)row["BookingsCount"];
            }


            // Stops scanning once a user approval has been seen and a common approval reported
            // bookings. Later rows then do not count toward dates, active tasks or the
            // automatic-approval check.
            if (hasUserApprovals && bookingsCount > 0)
              break; //No need to search sibling approval groups




            if (row.Field<Guid?>("Recipient") != null || row.Field<string>("DeciderRole") != null)
            {
              automaticApproved = false;
            }
          }

          //Order all done. If we have key steps, build initial for those by traversing through all approval groups, then all steps and produce results.
          if (singleApprovalGroupStep >= 0 || singleApprovalWorkflowStep != Guid.Empty)
          {
            //Add all steps the workflow version had
            AddSingleApprovalWorkflowSteps(result, singleApprovalGroupStep, singleApprovalWorkflowStep, approvalStatuses, tblApprovals, approvalStatus, orderActiveApprovalsCount);
          }

          if (hasUserApprovals)
          {
            //Ok, now go with user approvals and attach them and all steps accordingly, possibly on top of single approvals.
            if (currentCommonUserSingleApprovalTask)
            {
              commonSingleApprovalGroupStep = currentUserSingleApprovalGroupStep;
              commonSingleApprovalWorkflowStep = currentUserSingleApprovalWorkflowStep;
            }

            // For an order whose common approval covers more than one booking, one
            // service-specific branch item replaces the per-step user items.
            if (bookingsCount > 1 && isForOrder)
            {
              //One more special thing to implement. If we have more than one sever for the order, and deciders differ, we should display that
              ProgressChainItem childItem = new ProgressChainItem()
              {
                ImageSkinID = "imageServiceSpecific",
                ImageUrl = "/WM/Images/icons/64x64/branch.png",
                Title = GetPageString("Progress.Approval.ServiceSpecificTitle"),
                Text2 = GetPageString("Progress.Approval.ServiceSpecific"),
                IsActiveStep = true
              };
              result.Add(childItem);
            }
            else if (commonSingleApprovalGroupStep >= 0 || commonSingleApprovalWorkflowStep != Guid.Empty)
            {
              AddSingleApprovalWorkflowSteps(result, commonSingleApprovalGroupStep, commonSingleApprovalWorkflowStep, approvalStatuses, tblApprovals, approvalStatus, orderActiveApprovalsCount);
            }
          }

          //Finally, change the created date (if any closed date was found and no provisioning steps are shown).
          //This is done because the tracking actually stops when approval ends, not when provisioning starts.
          if(!approvalChain.IsActiveStep && lastClosedDate > DateTime.MinValue)
          {
            approvalChain.CreatedDate = lastClosedDate;
          }
        }

        // Assigned only after the whole scan succeeds; on an exception the catch below leaves the
        // item without children.
        approvalChain.ChildItems = result.ToArray();
        approvalChain.AutomaticallyApproved = automaticApproved;
      }
      catch (Exception ex)
      {
        Log.Error($"Build Order Progress Approval step fails. {ex?.InnerException?.Source}.", ex);
      }
    }


    /// <summary>
    /// Returns the ID of the first process instance whose InstanceId matches, or Guid.Empty when
    /// none matches.
    /// </summary>
    private static Guid GetProcessIdFromWorkflowInstaceId(Guid workflowInstanceId)
    {
      var dataTable = FragmentRequestBase.SimpleLoad(
          ClassGetIDFromName(PortalConsts.WorkflowProcessInstanceClassBase),
          @"[Expression-ObjectID] AS ProcessID",
          string.Format(@"InstanceId = '{0}'", workflowInstanceId));

      if (dataTable.Rows.Count > 0)
      {
        return (Guid)dataTable.Rows[0]["ProcessID"];
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Resolves the tracking service through the service locator. Only when the process has
    /// progress steps does it delegate to ProcessProgress, with the current provisioning status
    /// text passed as both status texts; otherwise it returns an empty array.
    /// </summary>
    private static ProgressChainItem[] BuildProgressChainForProcess(Guid processId, BookingProvisioningStatus provisionStatus)
    {
      ProcessTrackingInfo processInfo = DependencyResolver.ServiceLocator.Current
        .GetInstance<IProcessTrackingService>().GetProcessInfo(processId);

      if (processInfo.ProgressSteps.Length > 0)
      {
        string defaultStatusText = PickupHelper.GetDisplayString("SVCServiceBookingPickupProvisioningStatus", (int)provisionStatus);
        return ProcessProgress.BuildProgressChainForProcess(processInfo, GetPageString("ProvisioningStep.Completed"), defaultStatusText, defaultStatusText);
      }

      return new ProgressChainItem[0];
    }

    /// <summary>
    /// Steps before currentStep are marked completed, the step equal to it is the current one, and
    /// later steps show the provisioning status name. For example, with currentStep 3 and steps 1,
    /// 3 and 5: 1 is completed, 3 is active, and 5 shows the status.
    /// </summary>
    private static ProgressChainItem[] BuildProvisioningChain(int currentStep, BookingProvisioningStatus provisionStatus)
    {
      ProcessVisualizationStep[] steps = ProcessProgress.GetVisualizationGroupSteps(currentStep);
      var provisionStatusName = PickupHelper.GetDisplayString("SVCServiceBookingPickupProvisioningStatus", (int)provisionStatus);

      return steps.Select(pickupRow => new ProgressChainItem
      {
        ImageUrl = pickupRow.Image,
        Title = pickupRow.Name,
        IsActiveStep = pickupRow.PickupValue == currentStep,
        Text1 = pickupRow.PickupValue < currentStep ? GetPageString("ProvisioningStep.Completed") : provisionStatusName
      }).ToArray();
    }

    /// <summary>
    /// Appends one item per workflow-version step when workflowStep is set, otherwise one item per
    /// visualization group step. Each item is filled from the approval tasks of that step or
    /// removed again. Errors are logged and the items added so far stay in the list.
    /// </summary>
    private static void AddSingleApprovalWorkflowSteps(
      List<ProgressChainItem> items,
      int step,
      Guid workflowStep,
      Dictionary<BookingApprovalStatus, string> approvalStatuses,
      DataTable tblApprovals, BookingApprovalStatus approvalStatus,
      int orderActiveApprovalsCount)
    {
      try
      {
        //Find active deciders
        var activeApprovalsCount = tblApprovals.Select("State = " + ((int)ApprovalTaskState.Active).ToString()).Count();
        bool useWorkflowDecisionSteps = workflowStep != Guid.Empty;

        WorkflowVisualStepInfo[] visualizationSteps = useWorkflowDecisionSteps ? ProcessProgress.GetWorkflowVersionSteps(workflowStep) : ProcessProgress.GetVisualizationGroupSteps(step);

        //Important flag to know if we really have any steps
        bool activeStatusFound = false;

        foreach (var pickupRow in visualizationSteps)
        {
          // The filter depends on each step's runtime type: group steps match ApprovalStep by
          // value, and workflow steps match WorkflowStep by id.
          var currStepFilter = pickupRow is ProcessVisualizationStep ? $"ApprovalStep = {((ProcessVisualizationStep)pickupRow).PickupValue}" : $"WorkflowStep = '{pickupRow.Id}'";
          DataRow[] rows = tblApprovals.Select(currStepFilter, "DeciderUser asc");

          var step_data = new ProgressChainItem()
          {
            ImageUrl = pickupRow.Image,
            Title = pickupRow.Name
          };

          items.Add(step_data);

          if (rows.Length > 0)
          {
            //The purpose of the below is to sort out the deciders into still pending and closed decisions. 
            var pendingDecisions = new StringBuilder();
            var closedDecisions = new StringBuilder();

            int approvedBookingsCount = 0;
            int activeDecisionsCount = 0;
            var lastClosedDate = DateTime.MinValue;
            foreach (DataRow row in rows)
            {
              // Summed over all tasks of this step; the cast requires a non-null count.
              approvedBookingsCount += (int)row["ApprovedBookingsCount"];
              ApprovalTaskState state = (ApprovalTaskState)row["State"];

              //Pending decisions are those that are not closed yet
              StringBuilder currentUserDecision = state == ApprovalTaskState.Closed ? closedDecisions : pendingDecisions;

              // A user name is preferred, otherwise the role name. A DBNull role converts to an
              // empty string and is skipped by the length check.
              string decider = row["DeciderUser"] is string ? row["DeciderUser"].ToString() : row["DeciderRole"].ToString();
              if (decider.Length > 0)
              {
                if (currentUserDecision.Length > 0)
                {
                  currentUserDecision.Append("; ");
                }
                currentUserDecision.Append(decider);
              }

              if (state == ApprovalTaskState.Active)
              {
                activeDecisionsCount++;
              }
              else if (row["ClosedDate"] is DateTime)
              {
                DateTime closedDate = (DateTime)row["ClosedDate"];
                if (closedDate > lastClosedDate)
                {
                  lastClosedDate = closedDate;
                }
              }
            }

            // Pending deciders make this the current step. Duplicate names from user and role
            // tasks are removed before joining, and Text2 shows the None status text.
            if (pendingDecisions.Length > 0 || activeDecisionsCount > 0)
            {
              //Still have the decisions to wait
              List<string> distinctDeciders = pendingDecisions.ToString().Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
              activeStatusFound = true;
              step_data.IsActiveStep = true;
              step_data.Text1 = string.Join("; ", distinctDeciders);
              step_data.Text2 = approvalStatuses[BookingApprovalStatus.None];
            }
            else
            {
              // Renders a waiting-for-another-service item in place of decider names.
              if (orderActiveApprovalsCount > 0 && activeApprovalsCount == 0)
              {
                activeStatusFound = true;
                step_data.IsActiveStep = true;
                //We are still waiting for another service
                step_data.Title = GetPageString("Progress.Approval");
                step_data.Text1 = GetPageString("WaitingForAnotherService");
                step_data.Text2 = "&nbsp;";
                step_data.ImageSkinID = "imageApprovalWaitingForService";
                step_data.ImageUrl = "/WM/Images/icons/64x64/hourglass.png";
              }
              else
              {
                //Build the message about the processed decisions
                if (closedDecisions.Length > 0)
                {
                  List<string> distinctDeciders = closedDecisions.ToString().Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
                  step_data.Text1 = string.Join("; ", distinctDeciders);
                  // A canceled approval shows Canceled for every closed step. Otherwise the step
                  // shows Approved if any of its tasks approved at least one booking, else Denied.
                  // For example, closed tasks with counts 0 and 1 give Approved.
                  if (approvalStatus == BookingApprovalStatus.Canceled)
                  {
                    step_data.Text2 = approvalStatuses[BookingApprovalStatus.Canceled];
                  }
                  else
                  {
                    step_data.Text2 = approvalStatuses[approvedBookingsCount > 0 ? BookingApprovalStatus.Approved : BookingApprovalStatus.Denied];
                  }

                  if (lastClosedDate > DateTime.MinValue)
                  {
                    step_data.CreatedDate = lastClosedDate;
                  }
                }
                else
                {
                  //Sometimes, if all deciders are assigned to a group role which has no members, the result is as if there are no pending decisions
                  //In such case, we drop this step completely from the results
                  items.RemoveAt(items.Count - 1);
                }
              }
            }
          }
          else
          {
            //Check if the previous one was an active step
            if (activeStatusFound)
            {
              step_data.Text2 = approvalStatuses[approvalStatus];
            }
            else
            {
              items.RemoveAt(items.Count - 1);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error($"Build Order Progress Approval step fails. {ex?.InnerException?.Source}.", ex);
      }
    }

    /// <summary>
    /// Returns the visualization step of the most recently created booking that uses this
    /// provisioning process and has a step, or -1 when there is none.
    /// </summary>
    private static int FindVisualizationStepForProvisioningProcess(Guid process)
    {
      var pickupRequest = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.All, @"CreatedDate, VisualizationStep");
      pickupRequest.Where = $"Service.ProvisioningProcess = '{process}' AND VisualizationStep IS NOT NULL";
      pickupRequest.AddExtension(new FragmentRequestExtensionOrdered(
        pageSize: 1,
        startFrom: 0,
        orderBy: new[] { "CreatedDate", "DESC" }));
      pickupRequest.Load();

      DataRowCollection rows = pickupRequest.DataSet.Tables[0].Rows;
      if (rows.Count > 0)
      {
        return (int)rows[0]["VisualizationStep"];
      }
      else
      {
        return -1;
      }
    }


    /// <summary>
    /// Builds text only when the booking has a provisioning process and a start date. A min or max
    /// time counts only when both its value and its unit are positive. Both present gives a range,
    /// only max gives the max text, only min gives the min text, and neither gives an empty string.
    /// For example, min 2 and max 4 in the same unit give the range from start plus 2 to start plus
    /// 4.
    /// </summary>
    private static string GetBookingDeliveryTime(DataRow bookingRow)
    {
      int? minTime = bookingRow.Field<int?>("MinDeliveryTime");
      int? minUnit = bookingRow.Field<int?>("MinDeliveryTimeUnit");
      int? maxTime = bookingRow.Field<int?>("MaxDeliveryTime");
      int? maxUnit = bookingRow.Field<int?>("MaxDeliveryTimeUnit");
      DateTime? provisioningStart = bookingRow.Field<DateTime?>("ProvisioningStartDate");
      bool isExecuting = bookingRow.Field<Guid?>("ProvisioningProcess").GetValueOrDefault() != Guid.Empty;

      bool hasMinTime = minTime.HasValue && minTime.Value > 0 && minUnit.HasValue && minUnit.Value > 0;
      bool hasMaxTime = maxTime.HasValue && maxTime.Value > 0 && maxUnit.HasValue && maxUnit.Value > 0;

      if (isExecuting && provisioningStart.HasValue)
      {
        return hasMinTime || hasMaxTime ? (!hasMinTime || !hasMaxTime ? (!hasMinTime ? string.Format(GetPageString("MaxDeliveryTime"), AddDeliveryTimePeriod(provisioningStart.Value, maxTime.Value, (SLATimeUnit)maxUnit.Value)) : string.Format(GetPageString("MinDeliveryTime"), AddDeliveryTimePeriod(provisioningStart.Value, minTime.Value, (SLATimeUnit)minUnit.Value))) : string.Format(GetPageString("DeliveryTimeRange"), AddDeliveryTimePeriod(provisioningStart.Value, minTime.Value, (SLATimeUnit)minUnit.Value), AddDeliveryTimePeriod(provisioningStart.Value, maxTime.Value, (SLATimeUnit)maxUnit.Value))) : string.Empty;
      }

      return string.Empty;
    }

    /// <summary>
    /// Adds the span the helper derives from time and unit, then converts the sum from UTC to local
    /// time, so startDate is treated as UTC.
    /// </summary>
    private static DateTime AddDeliveryTimePeriod(DateTime startDate, int time, SLATimeUnit timeUnit)
    {
      TimeSpan ts = OrderProgressHelper.GetDeliveryTime(time, timeUnit);
      return ConvertHelper.UTCtoLocalTime(startDate + ts, TimeZoneInfo.Local);
    }
  }
}
