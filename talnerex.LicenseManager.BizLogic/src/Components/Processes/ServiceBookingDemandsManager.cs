/*
 * Turns approved, successfully provisioned service bookings into license demands, and removes
 * service-booking demand sources whose bookings are no longer valid. The DemandsManager overrides
 * pass either the booking IDs from ServiceBookingEventArgs or an empty array, and an empty array
 * leaves the queries unrestricted by ID. CreateDemands runs three selections: by target, by
 * consumer when no target is set, and by the owner of an AD account target. All three share the
 * booking filter and row mapping in GetDemandSources and hand their results to
 * LicenseDemandManager. RemoveInvalidDemands deletes the matching source records with one query
 * and then calls RecoveryObjectsManager.RemoveDemandsWithoutSources.
 */
using System;
using System.Data;
using System.Text;

using Valnonex.Common;
using Valnonex.DataProcessing.Contracts;
using Valnonex.WorkProcess.Core;

using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.LicenseManager.BizLogic.Repository;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
  /// <summary>
  /// Carries the booking IDs that a create or remove pass is limited to; an empty array means all
  /// bookings.
  /// </summary>
  [Serializable]
  public class ServiceBookingEventArgs : EventArgs
  {
    private Guid[] _ids;
    public ServiceBookingEventArgs( Guid[] ids )
    {
      _ids = ids;
    }

    public Guid[] Ids
    {
      get { return _ids; }
      set { _ids = value; }
    }
  }

  public class ServiceBookingDemandsManager : DemandsManager<ServiceBookingEventArgs>
  {
    #region Singleton pattern

    public static ServiceBookingDemandsManager Instance
    {
      get { return SingletonProvider.Instance; }
    }

    private static class SingletonProvider
    {
      internal static readonly ServiceBookingDemandsManager Instance = new ServiceBookingDemandsManager();
    }

    private ServiceBookingDemandsManager()
    {
    }

    #endregion

    /// <summary>
    /// Distinct global names returned to the DemandsManager base, one for creating demands and one
    /// for removing them.
    /// </summary>
    protected override string CreateLockName
    {
      get { return "Global\\F26EFDF2-61F3-473B-A283-DC439EEF05F0"; }
    }

    protected override string RemoveLockName
    {
      get { return "Global\\C5052805-5DA5-434E-BEA3-08660E2DE78D"; }
    }

    /// <summary>
    /// Passes new Guid[0] rather than null because the helpers read ids.Length, and a zero length
    /// skips the ID condition.
    /// </summary>
    protected override void RemoveInvalidDemandsProcess()
    {
      RemoveInvalidDemands(new Guid[0]);
    }

    protected override void CreateDemandsProcess()
    {
      CreateDemands( new Guid[0] );
    }

    protected override void RemoveInvalidDemandsProcess( ServiceBookingEventArgs args )
    {
      RemoveInvalidDemands( args.Ids );
    }

    protected override void CreateDemandsProcess( ServiceBookingEventArgs args )
    {
      CreateDemands( args.Ids );
    }

    /// <summary>
    /// Approves demands in the ForApproval state that have at least one source record of the
    /// ServiceBooking kind; demands whose sources are all of other kinds are not matched.
    /// </summary>
    public void ApproveDemands()
    {
      LogHelper.LogDebug( "Approving license demands with service booking source" );
      string filter = string.Format( @"State = {0} 
                        AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, 
			            s.[Expression-ObjectID] = base.[Expression-ObjectID] AND 
                            s.Source = {1} ))", DemandState.ForApproval, (int) LicenseDemandSource.ServiceBooking );
      LicenseDemandManager.Instance.ApproveDemands( filter );
    }

    /// <summary>
    /// The three selections run one after another, and each is created before the next query runs.
    /// Each query's NOT EXISTS clause skips bookings that already have a demand for the same target
    /// and for the same software or its global software, with a source record pointing at that
    /// booking, so a booking that already produced a demand is not selected again.
    /// </summary>
    private void CreateDemands( Guid[] bookingIds )
    {
      LicenseDemandInfoCollection demands = GetDemandSourcesByTarget( bookingIds );
      LogHelper.LogInfo(
        string.Format( "{0} approved software booking records with predefined target were found for creating demands.", demands.Count ) );
      LicenseDemandManager.Instance.CreateDemands( demands );

      demands = GetDemandSourcesByConsumer( bookingIds );
      LogHelper.LogInfo(
        string.Format( "{0} approved software booking records (target was not predefined) were found for creating demands.", demands.Count ) );
      LicenseDemandManager.Instance.CreateDemands( demands );

      demands = GetDemandSourcesByADAccount( bookingIds );
      LogHelper.LogInfo(
        string.Format( "{0} approved software booking records with Required Technical Target = 'AD Account' were found for creating demands.", demands.Count ) );
      LicenseDemandManager.Instance.CreateDemands( demands );
    }

    private void RemoveInvalidDemands( Guid[] bookingIds )
    {
      string bookingSubquery = "";
      // When IDs are given, an IN condition on SourceBooking with a trailing AND is inserted in
      // front of the EXISTS clause. With no IDs the string stays empty and the query covers all
      // service-booking sources.
      if (bookingIds.Length > 0)
      {
        bookingSubquery = bookingSubquery + " " +
                          DataLayerHelper.BuildInCondition("SourceBooking",
							bookingIds) + " AND";
      }

      // Filters demand source records. Only ServiceBooking sources qualify whose demand has no
      // entitlement period, no create date, or an age in days at least equal to the period. With a
      // 30-day period, a demand created 10 days ago is kept even if its booking became invalid,
      // and from day 30 it can be removed. The booking must also fail a validity check: not
      // approved, uninstalled, not an Install order, provisioning not available, accepted but not
      // successfully provisioned, a successful uninstall booking, no software, or no demand of
      // this object matching the booking's software and target.
      var ASQL = $@"Source = {(int)LicenseDemandSource.ServiceBooking} 
                    AND (T({LCMLicenseDemandClassBase.ClassName}).Software.EntitlementPeriod IS NULL OR T({LCMLicenseDemandClassBase.ClassName}).CreateDate IS NULL 
						OR DATEDIFF(day, T({LCMLicenseDemandClassBase.ClassName}).CreateDate, getdate()) >= T({LCMLicenseDemandClassBase.ClassName}).Software.EntitlementPeriod) 
                    AND {bookingSubquery}
					EXISTS(Subquery({SVCServiceBookingClassBase.ClassName} as booking, booking.id, 
						 booking.[ID] = base.SourceBooking AND
					    (
                            booking.{SVCServiceBookingClass.Attributes.ApprovalStatus} <> {ApprovalState.Approved} OR 
                            booking.{SVCServiceBookingClass.Attributes.Uninstalled} = 1 OR 
                            booking.{SVCServiceBookingClass.Attributes.OrderType} <> {SVCServiceBookingClass.OrderTypeList.Install} OR 
							booking.{SVCServiceBookingClass.Attributes.ProvisioningStatus} = {SVCServiceBookingClass.ProvisioningStates.NotAvailable} OR
							(ISNULL(booking.{SVCServiceBookingClass.Attributes.ProvisioningStatus}, {SVCServiceBookingClass.ProvisioningStates.Open}) <> {SVCServiceBookingClass.ProvisioningStates.Success} 
								AND booking.{SVCServiceBookingClass.Attributes.AcceptanceStatus} IN ({SVCServiceBookingClass.AcceptanceStates.Approved},{SVCServiceBookingClass.AcceptanceStates.NotRequired})) OR
							EXISTS(SUBQUERY(SVCServiceBookingClassBase AS B, B.ID,
									B.InstallationBooking = booking.ID AND B.{SVCServiceBookingClass.Attributes.OrderType} = {SVCServiceBookingClass.OrderTypeList.Uninstall} AND B.ProvisioningStatus={SVCServiceBookingClass.ProvisioningStates.Success})) OR
                            booking.{SVCServiceBookingClass.Attributes.Service}.{ServiceClass.Attributes.Software} IS NULL OR 
                            NOT EXISTS(Subquery({LCMLicenseDemandClassBase.ClassName} as d, d.id, 
						        d.[Expression-ObjectID] = base.[Expression-ObjectID] AND 
                                (booking.{SVCServiceBookingClass.Attributes.Service}.{ServiceClass.Attributes.Software} = d.Software OR booking.{SVCServiceBookingClass.Attributes.Service}.{ServiceClass.Attributes.Software} = d.Software.{SoftwareClass.Attributes.GlobalSoftware}) 
                                AND
                                (
                                    d.Target.[Expression-ObjectID] = booking.{SVCServiceBookingClass.Attributes.Target}.[Expression-ObjectID] OR
                                    d.Target.[Expression-ObjectID] = booking.{SVCServiceBookingClass.Attributes.Target}.T({SPSAccountClassBase.ClassName}).Owner.[Expression-ObjectID] OR
                                    d.Target.[Expression-ObjectID] = booking.{SVCServiceBookingClass.Attributes.Consumer}.[Expression-ObjectID]  
                                )
                            ))
                         )
                     ))";

      // The delete targets the demand source class, and the following call then deals with demands
      // left without any source.
      var command = new DeleteQueryCommand( SPSDataEngineSchemaReader.ClassGetIDFromName( LCMLicenseDemandClassSource.ClassName ), ASQL );
      command.Execute();

      RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
    }

    /// <summary>
    /// Selects bookings whose target is a user or computer in a relevant state. The demand is
    /// assigned to that target and takes the target's cost center, location and OU.
    /// </summary>
    private LicenseDemandInfoCollection GetDemandSourcesByTarget( Guid[] ids )
    {
      string columns =
        @"ID as SourceID,
				Service.Software.ID as SoftwareID,
				Service.Software.LicenseModel as LicenseModel,
                Service.Software.LicenseModel.CountExpression as CountExpression,
				Service.Software.[Language] as Language,
                Target.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSCommonClassBase).OU as OrgUnit";

      StringBuilder whereBuilder = new StringBuilder(
        $@"
                Target IS NOT NULL AND
                ( 
                    (Target.UsedInTypeSPSUserType IS NOT NULL AND Target.T(SPSCommonClassBase).State IN {RelevantForCompliancePersonStatuses}) OR
                    (Target.UsedInTypeSPSComputerType IS NOT NULL AND Target.T(SPSCommonClassBase).State IN {RelevantStatuses})
                )
				AND NOT {string.Format( ExcludingConditionAsql, "base.Service.Software.[Expression-ObjectID]", "base.Target.[Expression-ObjectID]" )}
                AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, 
				        d.Target.[Expression-ObjectID] = base.Target.[Expression-ObjectID] 
                        AND (d.Software = base.Service.Software OR d.Software.GlobalSoftware = base.Service.Software)	    				    
					    AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id,
						    s.[Expression-ObjectID] = d.[Expression-ObjectID] 
                            AND s.SourceBooking = base.ID 
                            AND s.Source = {(int) LicenseDemandSource.ServiceBooking})) ))" );

      // Appended only for a non-empty ID list; otherwise every booking that passes the filters is
      // considered, and the same holds in the two other selections.
      if (ids.Length > 0)
      {
        whereBuilder.AppendFormat( " AND ID IN ({0})", DataLayerHelper.Join( ",", ids ) );
      }

      return GetDemandSources( columns, whereBuilder.ToString() );
    }

    /// <summary>
    /// Selects bookings without a target. The consumer becomes the demand target and supplies the
    /// cost center, location and OU, provided the consumer is in a relevant person state.
    /// </summary>
    private LicenseDemandInfoCollection GetDemandSourcesByConsumer( Guid[] ids )
    {
      string columns =
        @"ID as SourceID,
				Service.Software.ID as SoftwareID,
				Service.Software.LicenseModel as LicenseModel,
                Service.Software.LicenseModel.CountExpression as CountExpression,
				Service.Software.[Language] as Language,
                Consumer.T(LCMDemandEntityClassBase).=ID as TargetID,
				Consumer.T(SPSCommonClassBase).CostCenter as CostCenter,
				Consumer.T(SPSCommonClassBase).Location as Location,
				Consumer.T(SPSCommonClassBase).OU as OrgUnit";

      StringBuilder whereBuilder = new StringBuilder(
        $@"
                Target IS NULL 
                AND Consumer.T(SPSCommonClassBase).State IN {RelevantForCompliancePersonStatuses} 
				AND NOT {string.Format( ExcludingConditionAsql, "base.Service.Software.[Expression-ObjectID]", "base.Consumer.[Expression-ObjectID]" )}
                AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, 
				        d.Target.[Expression-ObjectID] = base.Consumer.[Expression-ObjectID] 
                        AND (d.Software = base.Service.Software OR d.Software.GlobalSoftware = base.Service.Software)			    				    
					    AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id,
						    s.[Expression-ObjectID] = d.[Expression-ObjectID] 
                            AND s.SourceBooking = base.ID 
                            AND s.Source = {(int) LicenseDemandSource.ServiceBooking})) ))" );

      if (ids.Length > 0)
      {
        whereBuilder.AppendFormat( " AND ID IN ({0})", DataLayerHelper.Join( ",", ids ) );
      }

      return GetDemandSources( columns, whereBuilder.ToString() );
    }

    /// <summary>
    /// Selects bookings whose target is an AD account. The account's owner becomes the demand
    /// target and supplies the organizational columns, and the owner's state is checked instead of
    /// the account's.
    /// </summary>
    private LicenseDemandInfoCollection GetDemandSourcesByADAccount( Guid[] ids )
    {
      string columns =
        @"ID as SourceID,
				Service.Software.ID as SoftwareID,
				Service.Software.LicenseModel as LicenseModel,
                Service.Software.LicenseModel.CountExpression as CountExpression,
				Service.Software.[Language] as Language,
				Target.T(SPSAccountClassBase).Owner.T(LCMDemandEntityClassBase).ID as TargetID,
				Target.T(SPSAccountClassBase).Owner.T(SPSCommonClassBase).CostCenter as CostCenter,
				Target.T(SPSAccountClassBase).Owner.T(SPSCommonClassBase).Location as Location,
				Target.T(SPSAccountClassBase).Owner.T(SPSCommonClassBase).OU as OrgUnit";

      StringBuilder whereBuilder = new StringBuilder(
        $@"
				Target.UsedInTypeSPSAccountTypeAD IS NOT NULL 
				AND Target.T(SPSAccountClassBase).Owner.T(SPSCommonClassBase).State IN {RelevantForCompliancePersonStatuses} 
				AND NOT {string.Format( ExcludingConditionAsql, "base.Service.Software.[Expression-ObjectID]", "base.Target.T(SPSAccountClassBase).Owner.[Expression-ObjectID]" )}
                AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, 
				        d.Target.[Expression-ObjectID] = base.Target.T(SPSAccountClassBase).Owner.[Expression-ObjectID] 
                        AND (d.Software = base.Service.Software OR d.Software.GlobalSoftware = base.Service.Software)	    				    
					    AND EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id,
						    s.[Expression-ObjectID] = d.[Expression-ObjectID] 
                            AND s.SourceBooking = base.ID 
                            AND s.Source = {(int) LicenseDemandSource.ServiceBooking})) ))" );


      if (ids.Length > 0)
      {
        whereBuilder.AppendFormat( " AND ID IN ({0})", DataLayerHelper.Join( ",", ids ) );
      }

      return GetDemandSources( columns, whereBuilder.ToString() );
    }

    /// <summary>
    /// Every selection shares this booking filter. It requires approval, no uninstall flag, an
    /// Install order and provisioning Success, where a null status counts as Open and fails. It
    /// also requires no additional installation service, no software on the parent booking's
    /// service, and software on this service in a relevant state, where a null state counts as
    /// Active. Finally, no successful uninstall booking may refer to this booking.
    /// </summary>
    private LicenseDemandInfoCollection GetDemandSources( string columns, string additionalFilter )
    {
      var demands = new LicenseDemandInfoCollection();

      string filter =
      $@"
                ApprovalStatus = {ApprovalState.Approved} 
                AND ISNULL(Uninstalled, 0) = 0
                AND OrderType = {SVCServiceBookingClass.OrderTypeList.Install}
				AND ISNULL(ProvisioningStatus, {SVCServiceBookingClassBase.ProvisioningStates.Open}) = {SVCServiceBookingClassBase.ProvisioningStates.Success}
				AND ISNULL(AdditionalInstallationService, 0) = 0
				AND ParentBooking.Service.Software IS NULL
				AND Service.Software IS NOT NULL
				AND ISNULL(Service.Software.T(SPSCommonClassBase).State, {StatusService.Active}) IN " + RelevantForSoftwareStatuses + string.Format( @"
				AND NOT EXISTS(SUBQUERY(SVCServiceBookingClassBase AS B, B.ID,
						B.InstallationBooking = base.ID AND B.OrderType = {0} AND B.ProvisioningStatus={1}))", SVCServiceBookingClass.OrderTypeList.Uninstall, SVCServiceBookingClass.ProvisioningStates.Success);

      FragmentRequestReport request = new FragmentRequestReport( DataSchemaHelper.SVCServiceBookingClassBaseId, columns );

      request.SuppressSecurityColumns = true;
      request.SuppressTypeIDHelperColumn = true;

      // The caller's filter is joined with AND, so it must be a complete condition without a
      // leading AND.
      request.Where = filter + " AND " + additionalFilter;
      request.Load();

      var resultSet = request.DataSet;
      // After Load, the result table is looked up by SelectTableName and read row by row, one
      // demand info per booking row.
      DataTable d = resultSet.Tables[request.SelectTableName];

      foreach (DataRow row in d.Rows)
      {
        var info = new LicenseDemandInfo();
        // Values are parsed with Guid.Empty, 0 or an empty string given as the fallback for
        // missing or unreadable data.
        info.CostCenter = ConvertHelper.ParseGuid( row["CostCenter"], Guid.Empty );
        info.Location = ConvertHelper.ParseGuid( row["Location"], Guid.Empty );
        info.OU = ConvertHelper.ParseGuid( row["OrgUnit"], Guid.Empty );
        info.Target = ConvertHelper.ParseGuid( row["TargetID"], Guid.Empty );
        info.SourceID = ConvertHelper.ParseGuid( row["SourceID"], Guid.Empty );
        // Software is resolved per tenant using the OU read above, so the OU must be set before
        // this line.
        info.Software = Software.Instance.GetTenantSoftware( ConvertHelper.ParseGuid( row["SoftwareID"], Guid.Empty ), info.OU );
        info.LicenseModel = ConvertHelper.ParseGuid( row["LicenseModel"], Guid.Empty );
        info.Language = ConvertHelper.ParseInt( row["Language"], 0 );
        info.Source = LicenseDemandSource.ServiceBooking;
        info.CountExpression = ConvertHelper.ParseString( row["CountExpression"], string.Empty );
        demands.Add( info.ID, info );
      }

      return demands;
    }
  }
}
