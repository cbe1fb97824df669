using System.Web;
using System.Web.UI;

namespace talnerex.SPS.ApplicationController.General
{
    /// <summary>
    /// What pages and user controls share of the application workflow: the current state and the previous
    /// page (kept in the session), the validation message and the redirect to the workflow's next page.
    /// </summary>
    public class CommonFunctionality
    {
        private const string StateKey = "SPS.ApplicationController.CurrentApplicationState";

        private const string PrevPageKey = "SPS.ApplicationController.PrevPageName";

        public ApplicationState CurrentApplicationState
        {
            get { return Get(StateKey) as ApplicationState; }
            set { Set(StateKey, value); }
        }

        public string PrevPageName
        {
            get { return Get(PrevPageKey) as string; }
            set { Set(PrevPageKey, value); }
        }

        public string ValidationMessage { get; set; }

        /// <summary>Goes on to the next page of the current workflow state, or reloads the page.</summary>
        public void Redirect(Page page)
        {
            ApplicationState state = CurrentApplicationState;
            string target = state != null && !string.IsNullOrEmpty(state.NextPage) ? state.NextPage : page.Request.RawUrl;
            PrevPageName = page.Request.Path;
            page.Response.Redirect(target, false);
        }

        /// <summary>Goes on from the given page (it becomes the previous page).</summary>
        public void Redirect(string currentPage, Page page)
        {
            ApplicationState state = CurrentApplicationState;
            string target = state != null && !string.IsNullOrEmpty(state.NextPage) ? state.NextPage : page.Request.RawUrl;
            PrevPageName = currentPage;
            page.Response.Redirect(target, false);
        }

        private static object Get(string key)
        {
            HttpContext context = HttpContext.Current;
            return context == null || context.Session == null ? null : context.Session[key];
        }

        private static void Set(string key, object value)
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.Session != null)
                context.Session[key] = value;
        }
    }
}
