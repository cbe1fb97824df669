using System;
using talnerex.SPS.BizLayer.Client.Tasks;

namespace talnerex.SPS.WebUI.Components.Logic
{
    /// <summary>
    /// Ajax entry of the task pages: the client calls DataContextManager.ReleaseContext(id) when a task
    /// page closes, so the TaskManager drops the data context it held for the page.
    /// </summary>
    public class DataContextManager
    {
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public void ReleaseContext(string contextId)
        {
            Guid id;
            if (Guid.TryParse(contextId, out id))
                TaskManager.Instance.ReleaseContext(id);
        }
    }
}
