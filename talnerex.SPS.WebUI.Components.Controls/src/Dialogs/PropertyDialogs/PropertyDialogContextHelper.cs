/*
 * Publishes the object shown in a property dialog to the client-side context aggregator of the
 * Valnonex library. PublishDialogContext works on the page that handles the current HTTP request
 * and does nothing when that handler is not a Page. It decides from request values whether to
 * publish, reads the object's state, and registers one script block that publishes the type,
 * state, record, current object and revert task contexts.
 */
using Valnonex.BizLogic.Common;
using Valnonex.Web.UI.Controls;
using System;
using System.Web;
using System.Web.UI;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    public static class PropertyDialogContextHelper
    {
        private static readonly Guid _revertActionId = new Guid("CE1B0423-5B52-E111-899A-00248CFE51B9");

        public static void PublishDialogContext(SPSObject spsObject)
        {
            Page page = HttpContext.Current.CurrentHandler as Page;

            if (page != null)
            {
                bool result;
                // An explicit, parsable PublishContext value decides on its own. Without one, the
                // context is published only when there is no PrintingRequest value and
                // DisableTaskExecution is not true; for example, no PublishContext together with
                // PrintingRequest=1 publishes nothing.
                if (!bool.TryParse(page.Request["PublishContext"], out result))
                {
                    var disableTasks = false;
                    bool.TryParse(page.Request["DisableTaskExecution"], out disableTasks);
                    result = string.IsNullOrEmpty(page.Request["PrintingRequest"]) && !disableTasks;
                }

                // Objects with an empty ID are never published.
                if (result && spsObject.ObjectID != Guid.Empty)
                {
                    int objectState = 0;
                    Guid schemaSPSCommonClassBaseId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase");
                    if (SPSDataEngineSchemaReader.ClassUsedInType(schemaSPSCommonClassBaseId, spsObject.TypeID) &&
                        !spsObject["SPSCommonClassBase"].IsNull("State"))
                    {
                        // The state is read only when the type includes SPSCommonClassBase and its
                        // State value is not null; otherwise 0 is published.
                        objectState = (int)spsObject["SPSCommonClassBase"]["State"];
                    }

                    // The script is guarded so that it does nothing on pages where the Valnonex
                    // client library is not loaded.
                    page.ClientScript.RegisterClientScriptBlock(typeof(PropertyDialogContextHelper), @"PublishContext",
                        string.Format("\r\nif (typeof(Valnonex)!='undefined')\r\n{{\r\n" +
                                      "\tValnonex.ContextAggregator.publish(Valnonex.SelectedTypesContext.newData('{0}'));\r\n" +
                                      "\tValnonex.ContextAggregator.publish(Valnonex.SelectedStatesContext.newData('{1}'));\r\n" +
                                      "\tValnonex.ContextAggregator.publish(Valnonex.SelectedRecordsContext.newData('{0}', '{2}'));\r\n" +
                                      "\tValnonex.ContextAggregator.publish(new Valnonex.CurrentObjectContext('{0}', '{2}'));\r\n" +
                                      "\tValnonex.ContextAggregator.publish(new Valnonex.CurrentRevertTaskContext('{3}'));\r\n}}",
                                      spsObject.TypeID,
                                      objectState,
                                      spsObject.ObjectID,
                                      _revertActionId
                                      ), true);
                }
            }
        }
    }
}
