/*
 * Finds change requests whose scheduled start or end time has passed and whose service status has
 * not yet been applied, and acts on each batch in three steps: insert a communication record, set
 * the matching "IsSet" flag, then set the availability of the linked services.
 * ProcessChangeRequestsDateReached runs the start pass and then the end pass, and both passes use
 * the current UTC time as the cutoff. The queries only match rows whose flag is 0, and
 * MarkChangeOnDateAsSet sets it to 1. Because of this, a request is normally handled once for each
 * of its two dates.
 */
namespace talnerex.ServiceManager.BizLogic.Services
{
  using Valnonex.Common;
  using Valnonex.Resources;
  using Valnonex.Runtime.CompilerServices;
  using System;
  using System.Data;
  using System.Linq;
  using talnerex.ServiceManager.Common.DataContracts;
  using talnerex.SPS.DataLayer;
  using talnerex.SPS.DataLayer.Command;
  using talnerex.SPS.DataLayer.Schema;
  using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

  public class ChangeRequestManagerService
  {
    /// <summary>
    /// Class ID targeted by MarkChangeOnDateAsSet when it writes the "IsSet" flags.
    /// </summary>
    private Guid _changeClassID = new Guid("46737b72-102e-e011-49a2-00261890e11f");
    /// <summary>
    /// Relation class that UpdateServiceHealthStatus reads to turn change IDs into the IDs whose
    /// availability it updates.
    /// </summary>
    private Guid _changeServiceRelationClassID = new Guid("98D4360E-3B80-E211-0D99-005056C00008");
    private readonly ILog _log = LogFactory.GetLog(typeof(ChangeRequestManagerService));
    /// <summary>
    /// Inserted into the ASQL filters as T(...) to address the change-specific columns.
    /// </summary>
    private const string _changeClassName = "SVMActivityClassChange";

    [LogAspect]
    public void ProcessChangeRequestsDateReached()
    {
      // Order matters when both dates of a request have passed by the same run: the start pass
      // writes availability 30 and then the end pass writes 10, so 10 is the value left.
      this.ProcessStartDateReached();
      this.ProcessEndDateReached();
    }

    [ProfilePerformance]
    [LogAspect]
    private void ProcessStartDateReached()
    {
      FragmentRequestBase fragmentRequestBase = 
        new FragmentRequestBase(SVMConst.ActivityClassBaseId, ColumnSelectOption.All, "[Expression-ObjectID] AS ObjectID, [ID] AS ID");
      // Matches change-request activities whose state is not 10013, that are visible in the
      // availability center and flagged to set status on start, that are not yet handled, and
      // whose start date is before @date.
      fragmentRequestBase.Where = 
        $@"T(SPSCommonClassBase).TypeID = '{SVMConst.ChangeRequestTypeId}'
	AND T(SPSCommonClassBase).State <> {10013}
	AND VisibleInServiceAvailabilityCenter = 1
	AND T({_changeClassName}).SetServiceStatusOnChangeStart = 1
	AND T({_changeClassName}).ServiceStatusOnChangeStartIsSet = 0
	AND T({_changeClassName}).StartDateChange IS NOT NULL AND T({_changeClassName}).StartDateChange < @date";

      FragmentRequestBase fragment = fragmentRequestBase;
      // The comparison with @date is strict, so a start date equal to the current UTC time waits
      // for the next run.
      fragment.AsqlParameters.Add("@date", AttributeType.DateType, DateTime.Now.ToUniversalTime());
      fragment.Load();
      DataRowCollection rows = fragment.DataSet.Tables[0].Rows;
      // An empty result only logs at debug level; no insert or update is executed.
      if (rows.Count == 0)
      {
        this._log.Debug("Service Desk - Change Request manager: No change requests found with start date reached.");
      }
      else
      {
        // ObjectID feeds the communication and flag steps, and ID feeds the service lookup; null
        // values become Guid.Empty, and both arrays follow the same row order.
        var idArray = rows.Cast<DataRow>().Select<DataRow, Guid>(row => row.Field<Guid?>("ObjectID") ?? Guid.Empty).ToArray<Guid>();
        Guid[] changeIds = rows.Cast<DataRow>().Select<DataRow, Guid>(row => row.Field<Guid?>("ID") ?? Guid.Empty).ToArray<Guid>();
        // Communication is inserted before the flag is set: if the insert throws, the flag stays 0
        // and the request matches again next run; once flagged, a failing availability update is
        // not retried.
        this.AddCommunication(idArray, 11, GRM.GetString(typeof (ChangeRequestManagerService), "ChangeStartedCommunication"));
        this.MarkChangeOnDateAsSet(idArray, "ServiceStatusOnChangeStartIsSet");
        this.UpdateServiceHealthStatus(changeIds, 30);
      }
    }

    [LogAspect]
    [ProfilePerformance]
    private void ProcessEndDateReached()
    {
      FragmentRequestBase fragmentRequestBase = new FragmentRequestBase(SVMConst.ActivityClassBaseId, ColumnSelectOption.All, "[Expression-ObjectID] AS ObjectID, [ID] AS ID");
      // Same filter as the start pass, but on the end-date columns and the end flag.
      fragmentRequestBase.Where = 
        $@"T(SPSCommonClassBase).TypeID = '{SVMConst.ChangeRequestTypeId}'
	AND T(SPSCommonClassBase).State <> {10013}
	AND VisibleInServiceAvailabilityCenter = 1
	AND T({_changeClassName}).SetServiceStatusOnChangeEnd = 1
	AND T({_changeClassName}).ServiceStatusOnChangeEndIsSet = 0
	AND T({_changeClassName}).EndDateChange IS NOT NULL AND T({_changeClassName}).EndDateChange < @date";

      FragmentRequestBase fragment = fragmentRequestBase;
      fragment.AsqlParameters.Add("@date", AttributeType.DateType, DateTime.Now.ToUniversalTime());
      fragment.Load();
      DataRowCollection rows = fragment.DataSet.Tables[0].Rows;
      if (rows.Count == 0)
      {
        this._log.Debug("Service Desk - Change Request manager: No change requests found with end date reached.");
      }
      else
      {
        var idArray = rows.Cast<DataRow>().Select<DataRow, Guid>(row => row.Field<Guid?>("ObjectID") ?? Guid.Empty).ToArray<Guid>();
        Guid[] changeIds = rows.Cast<DataRow>().Select<DataRow, Guid>(row => row.Field<Guid?>("ID") ?? Guid.Empty).ToArray<Guid>();
        // End pass uses communication status 12 and availability 10, where the start pass uses 11
        // and 30.
        this.AddCommunication(idArray, 12, GRM.GetString(typeof (ChangeRequestManagerService), "ChangeEndedCommunication"));
        this.MarkChangeOnDateAsSet(idArray, "ServiceStatusOnChangeEndIsSet");
        this.UpdateServiceHealthStatus(changeIds, 10);
      }
    }

    private void AddCommunication(Guid[] objectIds, int status, string message)
    {
      // Insert-select that adds one communication for every activity row whose ObjectID is in
      // @IDs; a null message becomes empty, and single quotes are doubled so the text stays inside
      // its quoted literal, e.g. Don't becomes 'Don''t'.
      var insertQueryCommand = new InsertQueryCommand(SVMConst.CommunicationClassId, "Message, Status, CreatedDate, UsedInTypeSVMChangeRequestType", true, SVMConst.ActivityClassBaseId, "'" + (message ?? string.Empty).Replace("'", "''") + "' AS Message, " + string.Format("{0} AS Status, ", status) + "@date AS CreatedDate, [Expression-ObjectID] AS UsedInTypeSVMChangeRequestType", "[Expression-ObjectID] IN (@IDs)");
      insertQueryCommand.AsqlParameters.Add("@IDs", objectIds);
      insertQueryCommand.AsqlParameters.Add("@date", AttributeType.DateType, DateTime.Now.ToUniversalTime());
      insertQueryCommand.Execute();
    }

    private void MarkChangeOnDateAsSet(Guid[] objectIds, string dateColumn)
    {
      // The column name is used both as the target column and as the alias of the constant 1
      // written to it.
      new UpdateQueryCommand(this._changeClassID, dateColumn ?? "", "1 AS " + dateColumn, AsqlHelper.BuildInCondition("[Expression-ObjectID]", objectIds)).Execute();
    }

    private void UpdateServiceHealthStatus(Guid[] ids, int status)
    {
      // Loads relation rows whose Services column is in the change IDs and takes their
      // RelatedTickets value as the ID for each row, turning null into Guid.Empty.
      Guid[] serviceIds = FragmentRequestBase.SimpleLoad(this._changeServiceRelationClassID, "[RelatedTickets] AS ID", AsqlHelper.BuildInCondition("Services", ids) ?? "").Rows?.Cast<DataRow>()?.Select<DataRow, Guid>(row => row.Field<Guid?>("ID") ?? Guid.Empty).ToArray<Guid>();
      // Sets CurrentAvailability to the given status and HealthStatusLastUpdate to the current UTC
      // time on SPSArticleClassBase rows whose ID is in the loaded list.
      UpdateQueryCommand updateQueryCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleClassBase"), "CurrentAvailability, HealthStatusLastUpdate", string.Format("{0} AS CurrentAvailability, @date AS HealthStatusLastUpdate", status), AsqlHelper.BuildInCondition("ID", serviceIds) ?? "");
      updateQueryCommand.AsqlParameters.Add("@date", AttributeType.DateType, DateTime.Now.ToUniversalTime());
      updateQueryCommand.Execute();
    }
  }
}
