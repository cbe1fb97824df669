using System;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    /// <summary>
    /// Ajax entry of the dialog toolbar: on OK or Apply the client saves every object the dialogs of the
    /// global session changed, in one transaction (OK also closes their sessions); on Cancel it drops them.
    /// Returns the error text, or an empty string when all went well.
    /// </summary>
    public class AjaxSessionUpdateObjects
    {
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public string UpdateSPSObjects(string globalSessionId, string toolBarEvent)
        {
            try
            {
                SessionUpdateObjectsManager.Instance.Save(new Guid(globalSessionId), toolBarEvent == "OK");
                return string.Empty;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return ex.Message;
            }
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public string CancelSPSObjects(string globalSessionId)
        {
            try
            {
                SessionUpdateObjectsManager.Instance.Cancel(new Guid(globalSessionId));
                return string.Empty;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return ex.Message;
            }
        }
    }
}
