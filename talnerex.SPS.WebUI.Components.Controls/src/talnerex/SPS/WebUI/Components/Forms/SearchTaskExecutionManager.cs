using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.Utility;
using Valnonex.Web.UI.Controls.Tasks;

namespace talnerex.SPS.WebUI.Components.Forms
{
    /// <summary>
    /// Runs the tasks a search page's client posts in its RunTaskInfo field (a ClientTaskInfo as JSON):
    /// after the page has loaded its data, the task runs on the page's data context through TaskManager;
    /// the client then opens the task's url, or is asked first when the task needs confirmation.
    /// </summary>
    public static class SearchTaskExecutionManager
    {
        private const string RunTaskInfoField = "RunTaskInfo";

        public static void Register(Page page)
        {
            ITaskDataProvider provider = page as ITaskDataProvider;
            if (provider == null)
                throw new ArgumentException("The page does not provide task data.", nameof(page));
            page.LoadComplete += (sender, e) =>
            {
                HiddenField field = page.FindControl(RunTaskInfoField) as HiddenField;
                if (field == null || string.IsNullOrEmpty(field.Value))
                    return;
                string script = RunTask(field.Value, provider, field.ClientID);
                field.Value = string.Empty;
                ScriptManager.RegisterStartupScript(page, typeof(SearchTaskExecutionManager), "RunTask", script, true);
            };
        }

        /// <summary>Runs the posted task and gives the client script that carries its result out.</summary>
        public static string RunTask(string taskInfo, ITaskDataProvider provider, string fieldClientId)
        {
            ClientTaskInfo info = TaskExecutionManager.LoadTaskInfo(taskInfo);
            TaskResult result = TaskManager.Instance.Execute(info.Info.ActionId, provider, info.Confirmed);
            if (result.ConfirmationRequired)
            {
                info.Confirmed = true;
                return string.Format("if (confirm('{0}')) {{ document.getElementById('{1}').value = '{2}'; __doPostBack('', ''); }}",
                    (result.ConfirmationText ?? string.Empty).JavaScriptStringEncode(false), fieldClientId, JsonConvert.SerializeObject(info).JavaScriptStringEncode(false));
            }
            return string.IsNullOrEmpty(result.Url) ? string.Empty : string.Format("window.open('{0}');", result.Url.JavaScriptStringEncode(false));
        }
    }
}
