using System;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Common;
using Valnonex.Services.Client;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.ComplianceRules;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.ServiceManager.Common;
using Valnonex.Hosting.Contracts;
using talnerex.SPS.Contracts;

namespace talnerex.ServiceManager.BizLogic.Utility
{
  /// <summary>
  /// Adapter exposing the static helper through IComplianceRuleRaise; the sequence is copied to an
  /// array before raising.
  /// </summary>
  class ComplianceRuleRaise : IComplianceRuleRaise
  {
    public void RaiseCoruEvent(Guid ruleId, IEnumerable<SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor> info)
    {
      ComplianseRuleHelper.RaiseCREvent(ruleId, info.ToArray());
    }
  }

  /// <summary>
  /// Helper class for Compliance Rules.
  /// </summary>
  public class ComplianseRuleHelper
  {
    /// <summary>
    /// Resolved from the container on every access, not cached.
    /// </summary>
    private static IComplianceRuleEventService ComplianceRuleEngine
    {
      get { return ContainerFactory.Resolver.Get<IComplianceRuleEventService>(); }
    }

    /// <summary>
    /// Raises a compliance rule.
    /// </summary>
    /// <param name="ruleId">RuleID to raise</param>
    /// <param name="info">ObjectGuid to report</param>
    public static void RaiseCREvent(Guid ruleId, SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor info)
    {
      RaiseCREvent(ruleId, new [] {info});
    }

    /// <summary>
    /// Raises a compliance rule.
    /// </summary>
    /// <param name="ruleId">RuleID to raise</param>
    /// <param name="info">ObjectGuid to report</param>
    public static void RaiseCREvent(Guid ruleId, SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor[] info)
    {
      // All descriptors go into a single event context under one rule id; every item is stamped
      // with the current UTC time.
      var eventContext = new EventContextDTO(ruleId);

      foreach (var objectDescriptor in info)
      {
        var eventItem = new EventItem(objectDescriptor.TypeID, objectDescriptor.ObjectID, DateTime.UtcNow);
        // Each descriptor's Data must not be null, or the loop throws.
        foreach (var data in objectDescriptor.Data)
        {
          eventItem.Data.Add(new EventItemData(data.Key, data.Value));
        }
        eventContext.Items.Add(eventItem);
      }

      // A ComplianceRuleException is treated as a disabled rule and only logged at debug level;
      // other exceptions propagate.
      try
      {
        ComplianceRuleEngine.RegisterEvent(eventContext);
      }
      catch (SPS.ComplianceRules.Base.Core.ComplianceRuleException)
      {
        LogHelper.WriteFormat(LogType.DEBUG, "SVM: The Compliance Rule (SPSComplianceRuleClassBase.[Expression-ObjectID] = '{0}') is not executed because it is disabled.", ruleId);
      }
    }

    /// <summary>
    /// Reports a successful action task result.
    /// </summary>
    public static void RegisterActionEvent(Guid typeId, Guid objectId, Guid actionId)
    {
      // Reports the action on exactly one object of one type, always as successful.
      var context = new talnerex.SPS.BizLayer.Client.Tasks.Contexts.GenericContext
      {
        SelectedTypes = new Guid[] { typeId },
        SelectedObjects = new Guid[] { objectId }
      };
      context.CustomData["@TaskId"] = actionId;
      context.CustomData["@Date"] = DateTime.UtcNow;

      talnerex.SPS.BizLayer.Client.Tasks.TaskManager.Instance.ReportActionResult(context, talnerex.SPS.BizLayer.Client.TaskExecutionResult.Success);
    }

    public static void RegisterTypeInsertEvent(Guid typeId, Guid objectId, Guid userId, Guid[] blockedTypeIds)
    {
      ComplianceRuleEngine.RegisterTypeInsertEvent(typeId, objectId, userId, blockedTypeIds);
    }

    /// <summary>
    /// Ändert den CREventQueue Eintrag von einem TypeId auf einen neuen Typen
    /// </summary>
    /// <param name="objectID">Die ObjectID </param>
    /// <param name="oldTypeID">Der alte TypeID Wert der ersetzt werden soll</param>
    /// <param name="newTypeID">Der neue TypeID Wert der den alten überschreibt</param>
    public static void TransformCoRuEventData(Guid objectID, Guid oldTypeID, Guid newTypeID)
    {
      // Rewrites the queued event rows for this object so they carry the new type id in CIID
      // instead of the old one.
      Guid typeID = SPSDataEngineSchemaReader.ClassGetIDFromName("CREventQueueClassBase");
      UpdateQueryCommand cmd = new UpdateQueryCommand(typeID, "CIID", string.Format("'{0}' AS CIID", newTypeID), string.Format("CIID = '{0}' AND ObjectId = '{1}'", oldTypeID, objectID));
      // The update runs in a read-committed scope joining any ambient transaction; without
      // Complete the change is rolled back.
      using (SPSTransactionScope scope = new SPSTransactionScope(SPSTransactionScopeOption.Required, new SPSTransactionOptions(System.Data.IsolationLevel.ReadCommitted)))
      {
        cmd.Execute();
        scope.Complete();
      }
    }
  }
}
