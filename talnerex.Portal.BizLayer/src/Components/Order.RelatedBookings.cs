/*
 * Builds adjustment and repair orders from existing service bookings and works out which installed
 * bookings hang on others, for uninstall and repair. CreateAdjustmentOrder prepares each booking
 * with a linked adjustment copy, saves an order, hands the bookings to BookingCreator, reloads
 * them by order ID, then either completes approval or starts order processing.
 * GetBookingsWhereCurrentIsRequired widens a set of booking IDs until it stops growing, and
 * PrepareUninstallBookings merges that set with the requested IDs before filtering.
 * GetTopParentBookingsObjectId climbs at most four parent levels. The order object must be saved
 * with Update before its ObjectID is used to build or query bookings.
 */
using Valnonex.Common;
using Valnonex.Resources;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.Services.Workflow;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using talnerex.Portal.BizLayer.Approval;
using talnerex.Portal.BizLayer.Utility;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.DataLayer.DataObjectExtensions;
using talnerex.SPS.Contracts.Portal;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.BizLayer.Components
{
    public static partial class Order
    {
        /// <summary>
        /// Pairs an install booking with an adjustment copy. The copy is cloned before the install
        /// booking's Recipient, OrderType, CostCenter and ApprovalStatus are changed, so it keeps
        /// the values it had on entry. It gets OrderType 20 and its ChildServices and
        /// AdjustmentBooking are cleared, so the copy never nests further. Its InstallationBooking
        /// is a stub holding only the install booking's FragmentID.
        /// </summary>
        private static void FillInstallAdjustmentBookingInfo( OrderInfo orderInfo, ServiceBookingInfo installBooking, BookingApprovalStatus approvalStatus, BookingApprovalStatus uninstallApprovalStatus, bool useUninstallBookingApprovalFromService = false )
        {
            if ( installBooking == null )
                return;

            ServiceBookingInfo parentAdjustmentBooking = new ServiceBookingInfo { FragmentID = installBooking.FragmentID };
            ServiceBookingInfo adjustmentBooking = installBooking.CloneObject<ServiceBookingInfo>();
            adjustmentBooking.OrderType = 20;
            adjustmentBooking.AdjustmentBooking = null;
            adjustmentBooking.InstallationBooking = parentAdjustmentBooking;
            adjustmentBooking.ChildServices = null;
            // Example: with useUninstallBookingApprovalFromService true and
            // UninstallWithoutApproval true, the copy is Approved whatever uninstallApprovalStatus
            // is. If either of the two is false, the copy takes uninstallApprovalStatus.
            adjustmentBooking.ApprovalStatus = !useUninstallBookingApprovalFromService || !adjustmentBooking.UninstallWithoutApproval ? uninstallApprovalStatus : BookingApprovalStatus.Approved;
            installBooking.Recipient = orderInfo.RecipientID;
            installBooking.OrderType = AutomaticApprovalStep;
            installBooking.CostCenter = orderInfo.CostCenterID;
            installBooking.ApprovalStatus = approvalStatus;
            installBooking.AdjustmentBooking = adjustmentBooking;
        }

        /// <summary>
        /// Prepares one booking and then its child tree. The child step gets the same two statuses
        /// and flag, so parent and children are set up the same way.
        /// </summary>
        private static void InitInstallBooking( OrderInfo orderInfo, ServiceBookingInfo installBooking, BookingApprovalStatus installApprovalStatus, BookingApprovalStatus uninstallApprovalStatus, bool useUninstallBookingApprovalFromService )
        {
            if ( installBooking == null ) 
                return;

            // This call changes only the copy's ChildServices, so installBooking.ChildServices is
            // still present for the check below.
            FillInstallAdjustmentBookingInfo( orderInfo, installBooking, installApprovalStatus, uninstallApprovalStatus, useUninstallBookingApprovalFromService );
            if ( installBooking.ChildServices != null )
                InitInstallAdjustmentChildBookings( orderInfo, installBooking.ChildServices, installApprovalStatus, uninstallApprovalStatus, useUninstallBookingApprovalFromService );
        }

        /// <summary>
        /// Returns Guid.Empty and creates nothing when originalBookings or orderInfo is null. An
        /// empty list still creates and saves an order with no bookings, and All() on that empty
        /// list gives true, so with the flag set such an order is auto-approved.
        /// </summary>
        private static Guid CreateAdjustmentOrder( OrderInfo orderInfo, List<ServiceBookingInfo> originalBookings, BookingApprovalStatus installBookingApprovalStatus, BookingApprovalStatus uninstallBookingApprovalStatus, bool useUninstallBookingApprovalFromService = false )
        {
            var orderID = Guid.Empty;

            if ( originalBookings != null && orderInfo != null )
            {
                var bookings = new List<ServiceBookingInfo>();
                foreach ( var b in originalBookings )
                {
                    // Each caller booking goes through CloneObject before it is changed, and only
                    // the results are passed on to BookingCreator.
                    var booking = b.CloneObject();
                    InitInstallBooking( orderInfo, booking, installBookingApprovalStatus, uninstallBookingApprovalStatus, useUninstallBookingApprovalFromService );
                    bookings.Add( booking );
                }

                var order = ObjectRequest.CreateObject( PortalConsts.OrderTypeID );
                FillOrderCommonInfo( orderInfo, order, SelfServiceOrderType.AdjustmentOrder );
                // The order must be saved here, because its ObjectID is needed by BookingCreator
                // and by the booking query below.
                order.Update();
                
                var orderInfoInternal = GetOrderInfoInternalFromOrderSpsObject( order );

                var reader = BookingCreator.GetInstance( orderInfoInternal );
                reader.CreateBookings( bookings );

                var approvedBookingsId = new List<Guid>();
                var approvedBookings = new List<ServiceBookingInfo>();
                // Reloads the bookings just created for this order. Approval is judged from stored
                // state rather than the in-memory list, and the approved ones are collected for
                // the approval task.
                var where = string.Format( "Order.[Expression-ObjectId] = '{0}'", order.ObjectID );
                GetBookingsInfos( where, null, delegate ( ServiceBookingInfo bookingInfo )
                {
                    if ( bookingInfo.ApprovalStatus == BookingApprovalStatus.Approved )
                    {
                        approvedBookingsId.Add( bookingInfo.FragmentID );
                        approvedBookings.Add( bookingInfo );
                    }
                } );

                if ( approvedBookings.Count > 0 )
                {
                    string comment = GRM.GetString( typeof( ApprovalHelper ), "AutoAprovement.Comment.AdjustmentOrder" );
                    // The comment is formatted with the requestor's display expression, even
                    // though the variable is named recipientName.
                    string recipientName = orderInfo.RequestorID.GetUserDisplayExpression();
                    comment = string.Format( comment, recipientName );
                    var itemType = ConvertHelper.ParseGuid(
                        order["SPSSelfServiceOrderItemClassBase"]["ID"], Guid.Empty );
                    // The acting user is the current interactive user. When that ID is empty, the
                    // order's recipient is used instead, and it stands as both parameters of the
                    // task.
                    var recipient = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                    if ( recipient == Guid.Empty )
                        recipient = orderInfo.RecipientID;

                    ApprovalTask.CreateApprovalTask( Guid.Empty, recipient, recipient, ApprovalTaskState.AutoApprove, comment, itemType, approvedBookingsId.ToArray(), Guid.Empty, AutomaticApprovalStep );
                }

                // Without the flag, the order auto-approves only when both statuses passed in are
                // Approved. With the flag, each top-level booking in the local list (which holds
                // installBookingApprovalStatus) must be Approved, and so must any adjustment copy.
                bool autoApproveOrder;
                if( !useUninstallBookingApprovalFromService )
                    autoApproveOrder = installBookingApprovalStatus == BookingApprovalStatus.Approved && uninstallBookingApprovalStatus == BookingApprovalStatus.Approved;
                else
                {
                    // Example: install Approved, uninstall Pending, and each booking has
                    // UninstallWithoutApproval set. Every copy is then Approved, so
                    // autoApproveOrder is true.
                    autoApproveOrder = bookings.All( b => b.ApprovalStatus == BookingApprovalStatus.Approved )
                                       && bookings.Select( b => b.AdjustmentBooking ).All( b => b == null || b.ApprovalStatus == BookingApprovalStatus.Approved );
                }
                // True when no rebooking approval workflow name is configured. It is passed as the
                // third argument of StartOrderProcessing.
                var orderProcessed = string.IsNullOrWhiteSpace( GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.RebookingApprovalWorkflowName );

                if ( autoApproveOrder )
                {
                    ApprovalWatcher.CompleteAdjustmentOrderApproval( approvedBookings );
                }
                else
                    StartOrderProcessing( order, true, orderProcessed );

                // Set only after processing is triggered, so callers get Guid.Empty solely for
                // null input.
                orderID = order.ObjectID;
            }

            return orderID;
        }

        /// <summary>
        /// GetRepairBookingInfos also reports whether the bookings count as installation services.
        /// That flag steers both order processing and whether automatic approval runs.
        /// </summary>
        public static Guid CreateRepairOrder( OrderInfo info, Guid[] bookingIds, bool automaticApproval = false )
        {
            var bookingInfos = GetRepairBookingInfos( bookingIds, out var asInstallationService );
            var order = ObjectRequest.CreateObject( PortalConsts.OrderTypeID );
            FillOrderCommonInfo( info, order, SelfServiceOrderType.RepairOrder );
            order.Update();

            var orderInfoInternal = GetOrderInfoInternalFromOrderSpsObject( order );
            var bookingCreator = BookingCreator.GetInstance( orderInfoInternal );
            // Lets BookingCreator take catalog data from the existing bookings.
            bookingCreator.UseCatalogFromBooking = true;

            foreach ( var bookingInfo in bookingInfos )
            {
                // Every repair booking gets the order's RequestFor value as recipient. An
                // unparsable value becomes Guid.Empty.
                var recipient = ConvertHelper.ParseGuid( order["SPSSelfServiceOrderItemClassBase"]["RequestFor"], Guid.Empty );
                bookingInfo.Recipient = recipient;
                bookingInfo.OrderType = (int)SelfServiceOrderType.RepairOrder;
            }

            bookingCreator.CreateBookings( bookingInfos );

            // Approval can be skipped only when the global setting allows it and the caller asked
            // for automatic approval.
            var allowSkippingApprovement = ( GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowSkippingApproval && automaticApproval );
            StartOrderProcessing( order, asInstallationService, allowSkippingApprovement );
            // Automatic approval runs with an empty ID array only when the bookings are not
            // installation services.
            if(!asInstallationService)
                ApprovalWatcher.AutomaticOrderApprovement( order.ObjectID, new Guid[] { }, true, Guid.Empty, asInstallationService );

            // An attached ticket is linked to the new order only after processing has started.
            if ( info.HandlingTicket != null )
                HandleRelatedTicket( order.ObjectID, info.HandlingTicket );

            LogHelper.WriteFormat( LogType.DEBUG, "Repair order was created (Object ID = '{0}')", order.ObjectID );

            return order.ObjectID;
        }

        /// <summary>
        /// Returns an empty list without querying when whereExpression is null or empty. Otherwise
        /// rows of SVCServiceBookingClassBase are turned into infos, and action is called per
        /// booking, as CreateAdjustmentOrder does to pick out approved ones.
        /// </summary>
        internal static List<ServiceBookingInfo> GetBookingsInfos( string whereExpression, Dictionary<Guid, ServiceBookingInfo> bookingsDictionary, Action<ServiceBookingInfo> action )
        {
            var nodesId = new List<ServiceBookingInfo>();
            if ( !string.IsNullOrEmpty( whereExpression ) )
            {
                var request = GetBookingsRequest( whereExpression );
                request.Load();
                nodesId = GetBookingsInfoFromDataTable( request.DataSet.Tables["SVCServiceBookingClassBase"], bookingsDictionary, string.Empty, action );
            }
            return nodesId;
        }

        /// <summary>
        /// Climbs the parent chain of the first loaded booking while each link counts as mandatory,
        /// and returns the highest ancestor reached. Returns null for null or empty input, no rows,
        /// no parent, or a non-mandatory first link.
        /// </summary>
        private static Guid? GetTopParentBookingsObjectId( IReadOnlyCollection<Guid> bookingsObjectId, bool skipParentOfOptional )
        {
            if ( bookingsObjectId == null || bookingsObjectId.Count == 0 )
                return null;

            // Each level yields ParentBooking{n}, the object ID n levels up, and P{n}M. When
            // skipParentOfOptional is set, P{n}M is 1 only if the level-n service is in a set of
            // its parent's service that is not an alternative set or is mandatory. Otherwise P{n}M
            // is 1.
            var expressionTemplate = "{0}[Expression-ObjectID] as ParentBooking{1},"
                + ( skipParentOfOptional
                    ? "CASE WHEN EXISTS(SubQuery(SPSArticleGroupClassArticle as setRel, setRel.Id, setRel.Article = base.{0}Service AND setRel.T(SPSArticleClassBase).ID = base.{0}ParentBooking.Service AND (setRel.SetName.AlternativeSet = 0 OR setRel.IsMandatory = 1))) THEN 1 ELSE 0 END AS P{1}M"
                    : "1 AS P{1}M" );
            var expression = string.Join( ", ", new[]
			{
				"ID",
				GetParentBookingExpression( expressionTemplate, 0 ),
				GetParentBookingExpression( expressionTemplate, 1 ),
				GetParentBookingExpression( expressionTemplate, 2 ),
				GetParentBookingExpression( expressionTemplate, 3 ),
				GetParentBookingExpression( expressionTemplate, 4 )
			} );
            // ParentBooking0 is the booking's own object ID, and levels 1 to 4 walk up through
            // ParentBooking.
            var dataTable = FragmentRequestBase.SimpleLoad( PortalConsts.ServiceBookingClassBaseID, expression, AsqlHelper.BuildInCondition( "[Expression-ObjectID]", bookingsObjectId ) );

            if ( dataTable.Rows.Count > 0 )
            {
                // Only the first returned row is read, so with several IDs the result follows
                // whichever row comes first.
                var row = dataTable.Rows[0];
                Guid? result = null;
                // Example: A has parent B, B has parent C, all links mandatory. Step 0 gives B,
                // step 1 gives C, step 2 finds ParentBooking3 null and stops, so C is returned. At
                // most four levels are climbed.
                for ( int i = 0; i < 4; i++ )
                {
                    if ( row.Field<int>( $"P{i}M" ) == 1 )
                    {
                        var id = row.Field<Guid?>( $"ParentBooking{i + 1}" );
                        if ( id.HasValue )
                        {
                            result = id.GetValueOrDefault();
                            continue;
                        }
                    }

                    // A non-mandatory link or a missing parent ends the climb, and the last
                    // ancestor found is kept.
                    break;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Fills {0} with "ParentBooking." repeated level times and {1} with the level. For
        /// example, level 2 gives the prefix "ParentBooking.ParentBooking." and the aliases
        /// ParentBooking2 and P2M.
        /// </summary>
        private static string GetParentBookingExpression( string format, int level )
        {
            string levelExpression;
            switch ( level )
            {
                case 0:
                    levelExpression = string.Empty;
                    break;
                case 1:
                    levelExpression = "ParentBooking.";
                    break;
                case 2:
                    levelExpression = "ParentBooking.ParentBooking.";
                    break;
                case 3:
                    levelExpression = "ParentBooking.ParentBooking.ParentBooking.";
                    break;
                case 4:
                    levelExpression = "ParentBooking.ParentBooking.ParentBooking.ParentBooking.";
                    break;
                default:
                    throw new ArgumentOutOfRangeException( nameof( level ), level, "Parent level over 4 is not supported" );
            }

            return string.Format( format, levelExpression, level );
        }

        /// <summary>
        /// Does not set UserId or CheckRelated, so the search is not widened beyond a single pass.
        /// </summary>
        internal static Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired( Guid[] bookingIds, bool forCostCenterDecider )
        {
            return GetBookingsWhereCurrentIsRequired( new RelatedBookingsRequestInfo { BookingIds = bookingIds, UserIsCostCenterDecider = forCostCenterDecider } );
        }

        /// <summary>
        /// BookingIds must not be null here, because the HashSet constructor rejects null. With
        /// CheckRelated, each pass adds newly found dependent IDs to the query set and repeats
        /// until a pass adds none. The set only grows, so the loop ends.
        /// </summary>
        internal static Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequired( RelatedBookingsRequestInfo relatedBookingsRequest )
        {
            Dictionary<Guid, List<Guid>> result;
            var relatedIds = new HashSet<Guid>( relatedBookingsRequest.BookingIds );
            bool requestRelated;
            do
            {
                requestRelated = false;
                // Each pass re-queries the whole grown set. The returned map comes from the last
                // pass and is keyed over all IDs reached, not only the ones passed in.
                result = GetBookingsWhereCurrentIsRequiredInner( new RelatedBookingsRequestInfo { BookingIds = relatedIds.ToArray(), UserId = relatedBookingsRequest.UserId, UserIsCostCenterDecider = relatedBookingsRequest.UserIsCostCenterDecider } );
                // Example: {A} returns A to [B]. B is new, so {A,B} is queried and may return B to
                // [C]. C is added and the loop runs again until nothing new turns up.
                if ( relatedBookingsRequest.CheckRelated )
                    foreach ( var boking in result )
                        foreach ( var id in boking.Value )
                            if ( relatedIds.Add( id ) )
                                requestRelated = true;
            } while ( requestRelated );

            return result;
        }

        /// <summary>
        /// Maps each requested booking to the installed bookings of this user that depend on its
        /// service. Only keys with at least one dependent are kept, and empty input gives an empty
        /// map.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> GetBookingsWhereCurrentIsRequiredInner( RelatedBookingsRequestInfo relatedBookingsRequest )
        {
            var result = new Dictionary<Guid, List<Guid>>();
            var bookingIds = relatedBookingsRequest.BookingIds;
            if ( bookingIds != null && bookingIds.Length > 0 )
            {
                // An empty UserId means the current interactive user.
                var userId = relatedBookingsRequest.UserId == Guid.Empty ? SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID : relatedBookingsRequest.UserId;
                // As cost center decider, the user must administer the booking's cost center or be
                // its delegator, and the consumer must be one of the requested bookings'
                // consumers. Otherwise the user must be the consumer.
                var userRelation = relatedBookingsRequest.UserIsCostCenterDecider
                    ? string.Format( "((T(SPSCommonClassBase).CostCenter.Administrator = '{0}'" +
                                     " OR T(SPSCommonClassBase).CostCenter.Delegators.ID = '{0}')" +
                                     " AND Consumer IN SUBQUERY({1} AS B2, B2.Consumer, {2}))",
                        userId, PortalConsts.ServiceBookingClassName, AsqlHelper.BuildInCondition( "B2.[Expression-ObjectID]", relatedBookingsRequest.BookingIds ) )
                    : string.Format( "Consumer = '{0}'", userId );
                var userFieldName = SPSDataEngineSchemaReader.ClassGetMetaInfo( "SPSUserClassBase", "DisplayExpression" );

                //В сутевой части запроса не существует явной привязки в плане бронирования к "Согласующему" пользователю по заказу.
                //Находим все бронирования с [OrderType] = 10 и ProvisioningStatus =1 и обязательно проверяем [CostCenter] = {userid} (чтобы вернулись только те,
                // на которых этот пользователь является "Согласующим"), которые содержат искомую услугу ([article]) или какую либо опцию из их RelatedRequiredServices
                // (т.е. они могут являться основанием для "каскадного" запроса на утсановку, с включением в него зависимой опции [uninstall]).
                var request = FragmentRequestBase.SimpleLoad( PortalConsts.ServiceBookingClassBaseID, 
                    "[Expression-ObjectID] As BookingID," +
                    @"ISNULL(Service.SSPName, Service.Name) As ServiceName,
								Consumer,
								Consumer[" + userFieldName + @"] as RecipientString", string.Format(
                        @"{0} AND [Expression-ObjectID] {1}
                    AND	NOT EXISTS(SUBQUERY(
									SVCServiceBookingClassBase AS B,
									B.ID,
									B.Service = base.Service
									AND B.Consumer = base.Consumer
									AND B.[Expression-ObjectID] NOT {1}
									AND B.ProvisioningStatus = {2}
									AND B.Uninstalled = 0
									AND B.OrderType = {3}
						))", userRelation, AsqlHelper.BuildInCondition( string.Empty, relatedBookingsRequest.BookingIds ), ( int )ServiceBookingStatus.Installed, AutomaticApprovalStep ) );
                
                // The query above keeps a requested booking only if its consumer holds no other
                // installed, not uninstalled booking of the same service with OrderType
                // AutomaticApprovalStep outside the requested set. ToDictionary relies on each
                // BookingID appearing once.
                var bookingsDictionary = request.Rows.Cast<DataRow>().ToDictionary( row => (Guid)row["BookingID"], row => new List<Guid>() );

                if ( bookingsDictionary.Keys.Count > 0 )
                {
                    // The same subquery both filters dependents through EXISTS and returns, as
                    // BaseBookingID, which requested booking each dependent belongs to.
                    var expression = string.Format( @"SUBQUERY(
													[SchemaRelation-SPSArticleClassBase2SPSArticleClassBase0] AS S,
													S.RelatedRequiredServices.Bookings.[Expression-ObjectID],
													base.Uninstalled=0
														AND base.OrderType={1}
														AND base.Service = S.RequiredServices
														AND {0}
											)", AsqlHelper.BuildInCondition( "S.RelatedRequiredServices.Bookings.[Expression-ObjectID]", bookingsDictionary.Keys ), AutomaticApprovalStep );
                    // Dependents must be installed and match the same user relation as the
                    // requested bookings.
                    request = FragmentRequestBase.SimpleLoad( PortalConsts.ServiceBookingClassBaseID, $"[Expression-ObjectID] As BookingID, ISNULL(Service.SSPName, Service.Name) As ServiceName, {expression} As BaseBookingID", string.Format( "{0} AND ProvisioningStatus = {1} AND EXISTS({2})", userRelation, (int)ServiceBookingStatus.Installed, expression ) );
                    foreach ( DataRow dataRow in request.Rows )
                    {
                        // Rows whose BaseBookingID is not among the kept requested bookings are
                        // skipped.
                        if ( !bookingsDictionary.TryGetValue( (Guid)dataRow["BaseBookingID"], out var bookings ) )
                            continue;

                        // Empty or unparsable IDs and repeats are dropped, so each list holds
                        // distinct booking IDs.
                        var bookingId = ConvertHelper.ParseGuid( dataRow["BookingID"], Guid.Empty );
                        if ( bookingId != Guid.Empty && !bookings.Contains( bookingId ) )
                            bookings.Add( bookingId );
                    }
                }

                foreach ( var bookings in bookingsDictionary )
                {
                    var optionalBookings = bookings.Value;
                    if ( optionalBookings != null && optionalBookings.Count > 0 )
                        result.Add( bookings.Key, bookings.Value );
                }
            }

            return result;
        }

        /// <summary>
        /// Подготавливает бронирования удаления.
        /// </summary>
        internal static Guid[] PrepareUninstallBookings( Guid[] bookingObjectIds )
        {
            // Turns related checking on, so dependents of dependents are also collected.
            return PrepareUninstallBookings( new RelatedBookingsRequestInfo { BookingIds = bookingObjectIds, CheckRelated = true } );
        }

        /// <summary>
        /// Подготавливает бронирования удаления.
        /// </summary>
        internal static Guid[] PrepareUninstallBookings( RelatedBookingsRequestInfo relatedBookingsRequest )
        {
            // Null or empty input returns an empty array without querying.
            var bookingObjectIds = relatedBookingsRequest.BookingIds;
            if ( bookingObjectIds != null && bookingObjectIds.Length > 0 )
            {
                var bookinIdDictionary = new HashSet<Guid>( relatedBookingsRequest.BookingIds );
                //Добавляем id бронирований, которые зависят(содержат зависимые опции) от удаляемых бронирований.
                var optionalBookingIds = GetBookingsWhereCurrentIsRequired( new RelatedBookingsRequestInfo { BookingIds = relatedBookingsRequest.BookingIds, UserId = relatedBookingsRequest.UserId, UserIsCostCenterDecider = relatedBookingsRequest.UserIsCostCenterDecider, CheckRelated = true } );
                // Dependents join the requested IDs, and the set merges duplicates. CheckRelated
                // is forced on here whatever the caller passed.
                foreach ( var id in optionalBookingIds.SelectMany( kv => kv.Value ) )
                    bookinIdDictionary.Add( id );

                // Only installed, not uninstalled bookings are kept, without the
                // AdditionalInstallationService flag, whose service does not deny uninstallation.
                // The filters are joined with AND inside one pair of brackets.
                var filters = new List<string>
                {
                    $"ProvisioningStatus = {(int)ServiceBookingStatus.Installed}",
                    "Uninstalled = 0",
                    "(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0)",
                    $"(Service.UninstallationMode <> {(int)ServiceUninstallation.Deny})",
                };
                return GetBookingsObjectIdWithRelated( bookinIdDictionary.ToArray(), $"({string.Join( " AND ", filters )})", true, out _);
            }

            return new Guid[0];
        }

        /// <summary>
        /// Подготавливает бронирования ремонта.
        /// </summary>
        internal static Guid[] PrepareRepairBookings( Guid[] bookingObjectIds )
        {
             // Null or empty input returns an empty array without querying.
             if ( bookingObjectIds != null && bookingObjectIds.Length > 0 )
             {
                 // A booking with a parent passes whatever its service's RepairMode is. A
                 // top-level booking needs a RepairMode other than Deny.
                 var filters = new List<string>
                 {
                     "(AdditionalInstallationService IS NULL OR AdditionalInstallationService = 0)",
                     $"(ParentBooking IS NOT NULL OR Service.RepairMode <> {(int)ServiceRepair.Deny})"
                 };

                 return GetBookingsObjectIdWithRelated( bookingObjectIds, $"({string.Join( " AND ", filters )})", true, out _);
            }

            return new Guid[0];
        }

        /// <summary>
        /// Возвращает Бронирование для корректировки
        /// </summary>
        public static List<ServiceBookingInfo> GetAdjustmentBookingInfos( Guid[] bookingObjectIds )
        {
            // The cast chooses the overload that takes a per-booking callback, and passes none.
            return GetAdjustmentBookingInfos( bookingObjectIds, (Action<ServiceBookingInfo>)null );
        }

        /// <summary>
        /// Подгружает идентификаторы Service Booking.
        /// </summary>
        internal static Guid[] GetBookingsObjectIdWithRelatedParentAndChild( Guid[] bookingsObjectId, string filter )
        {
            // Service names are discarded.
            return GetBookingsObjectIdWithRelatedParentAndChild( bookingsObjectId, filter, out var _ );
        }

        /// <summary>
        /// Подгружает идентификаторы Service Booking с базовыми услугами и названием услуг.
        /// </summary>
        internal static Guid[] GetBookingsObjectIdWithRelatedParentAndChild( Guid[] bookingsObjectId, string filter, out Dictionary<Guid, string> bookingServiceNames )
        {

            // Passes false as the third argument, whereas the uninstall and repair preparation
            // passes true.
            return GetBookingsObjectIdWithRelated( bookingsObjectId, filter, false, out bookingServiceNames );

        }
    }
}
