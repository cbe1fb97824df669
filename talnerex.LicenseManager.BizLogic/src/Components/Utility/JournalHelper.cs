/*
 * Builds journal entries, without saving them, that record a change of license model on a demand
 * object. The three factories differ only in their numeric entry code and in naming the old model
 * "previousModel" or "originalModel". Each one attaches both models as data-object parameters of
 * the license model class base type. It also sets the creator from the current interactive
 * principal.
 */
using Valnonex.Contracts.Platform.Journal;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    internal class JournalHelper
    {
        public static JournalEntry CreateEntryDemandLicenseModelChanged(System.Guid demandObjId, System.Guid oldModel, System.Guid newModel)
        {
            // Code 603 here, with 623 and 609 below, is what tells the three entry kinds apart.
            // This factory is also the only one that names the old model "previousModel".
            JournalEntry je = new JournalEntry(demandObjId, DataSchemaHelper.LCMLicenseDemandTypeId, 603);
            je.Parameters.Add(new JournalEntryDataObjectParameter("previousModel", DataSchemaHelper.LCMLicenseModelClassBaseId, oldModel));
            je.Parameters.Add(new JournalEntryDataObjectParameter("newModel", DataSchemaHelper.LCMLicenseModelClassBaseId, newModel));
            // The creator is the interactive user, and the rule-driven and automatic variants
            // below record that same user.
            je.Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            return je;
        }

        public static JournalEntry CreateEntryLicenseModelChangedByRule(System.Guid demandObjId, System.Guid oldModel, System.Guid newModel)
        {
            // This has the same shape as the entry above, with code 623 and the old model named
            // "originalModel".
            JournalEntry je = new JournalEntry(demandObjId, DataSchemaHelper.LCMLicenseDemandTypeId, 623);
            je.Parameters.Add(new JournalEntryDataObjectParameter("originalModel", DataSchemaHelper.LCMLicenseModelClassBaseId, oldModel));
            je.Parameters.Add(new JournalEntryDataObjectParameter("newModel", DataSchemaHelper.LCMLicenseModelClassBaseId, newModel));
            je.Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            return je;
        }

        public static JournalEntry CreateEntryDemandLicenseModelChangedAutomatically(System.Guid demandObjId, System.Guid oldModel, System.Guid newModel)
        {
            // This matches the rule variant above except for code 609.
            JournalEntry je = new JournalEntry(demandObjId, DataSchemaHelper.LCMLicenseDemandTypeId, 609);
            je.Parameters.Add(new JournalEntryDataObjectParameter("originalModel", DataSchemaHelper.LCMLicenseModelClassBaseId, oldModel));
            je.Parameters.Add(new JournalEntryDataObjectParameter("newModel", DataSchemaHelper.LCMLicenseModelClassBaseId, newModel));
            je.Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            return je;
        }
    }
}
