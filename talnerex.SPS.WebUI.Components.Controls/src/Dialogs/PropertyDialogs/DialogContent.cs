/*
 * A user control wraps a MsgIframe and, during pre-render, rewrites ContentSrc so the frame URL
 * carries the current GlobalSessionId, UpdateOrder and IsUsedInTransaction. Those three values are
 * kept in ViewState and survive postbacks. ContentSrc is a plain field, so it must be set on each
 * request before pre-render or no Src attribute is written. RegisterMsgHandler and Style use
 * ContentContainer directly and need it to exist.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using Infragistics.WebUI.UltraWebTab;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.MsgExchange;
using talnerex.SPS.WebUI.Components.Logic;
using Assembly = System.Reflection.Assembly;
using Page = System.Web.UI.Page;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// Контрол-контейнер, що показує вміст діалогу у фреймі та передає йому
    /// параметри сесії, порядку оновлення і транзакції.
    /// </summary>
    public class DialogContent : BaseUserControl, IDialogContent
    {
        protected MsgIframe ContentContainer;

        public string ContainerID
        {
            get
            {
                // Returns null instead of throwing when the container is absent.
                return ContentContainer != null ? ContentContainer.ClientID : null;
            }
        }

        public void RegisterMsgHandler(string message, string handler)
        {
            var msgHandler = new MsgHandler(message, handler);
            ContentContainer.MessageHandlers.Add(msgHandler);
        }



        private string _contentContainerSrc;

        public System.Guid GlobalSessionId {
            get {
                // Unset values read back as Guid.Empty; the two properties below likewise default
                // to 0 and false.
                return (System.Guid)(ViewState["GlobalSessionId"] ?? Guid.Empty);
            }
            set { ViewState["GlobalSessionId"] = value; }
        }

        public int UpdateOrder
        {
            get { return (int)(ViewState["UpdateOrder"] ?? 0); }
            set { ViewState["UpdateOrder"] = value; }
        }

        public bool IsUsedInTransaction
        {
            get { return (bool)(ViewState["IsUsedInTransaction"] ?? false); }
            set { ViewState["IsUsedInTransaction"] = value; }
        }

        /// <summary>
        /// Not stored in ViewState, so it is lost between requests.
        /// </summary>
        public string ContentSrc {
            get {
                return _contentContainerSrc;
            }
            set {
                _contentContainerSrc = value;
            }
        }

        public CssStyleCollection Style
        {
            get { return ContentContainer.Style; }
        }
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            RegisterScriptFile("/SPS/Controls/Dialogs/PropertyDialogs/DialogContent.js", false);

            // Src is written only when both a source URL and the container exist.
            if (!string.IsNullOrEmpty(ContentSrc) && ContentContainer != null) {
                ContentContainer.Attributes["Src"] = PrepareContentSrc();
            }
            RegisterClientScript();

            base.OnPreRender(e);
        }

        /// <summary>
        /// Each of the three parameters is replaced where it already appears in the expected form
        /// and appended otherwise. Example: "Edit.aspx?x=1&amp;UpdateOrder=3" with UpdateOrder 5
        /// becomes
        /// "Edit.aspx?x=1&amp;UpdateOrder=5&amp;GlobalSessionId=&lt;guid&gt;&amp;IsUsedInTransaction=False".
        /// </summary>
        private string PrepareContentSrc() {
            var contentSrc = ContentSrc;

            // Matches only the hyphenated 36-character form, which is what Guid.ToString()
            // produces.
            string guidPattern = @"GlobalSessionId=[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}";
            contentSrc = ReplaceGuid(contentSrc, "GlobalSessionId", GlobalSessionId.ToString(), guidPattern);

            string updateOrderPattern = @"UpdateOrder=[0-9]*";
            contentSrc = ReplaceGuid(contentSrc, "UpdateOrder", UpdateOrder.ToString(), updateOrderPattern);

            // Matches only capitalised True or False, as produced by bool.ToString().
            string transactionPattern = @"IsUsedInTransaction=(True|False)";
            contentSrc = ReplaceGuid(contentSrc, "IsUsedInTransaction", IsUsedInTransaction.ToString(), transactionPattern);

            // Appended pairs always begin with "&", so ContentSrc is expected to contain a "?"
            // already.
            if (!Regex.IsMatch(contentSrc, guidPattern))
            {
                contentSrc = string.Format("{0}&GlobalSessionId={1}", contentSrc, GlobalSessionId);
            }

            if (!Regex.IsMatch(contentSrc, updateOrderPattern))
            {
                contentSrc = string.Format("{0}&UpdateOrder={1}", contentSrc, UpdateOrder);
            }

            if (!Regex.IsMatch(contentSrc, transactionPattern))
            {
                contentSrc = string.Format("{0}&IsUsedInTransaction={1}", contentSrc, IsUsedInTransaction);
            }

            return contentSrc;
        }

        /// <summary>
        /// Replaces every match of the pattern with key=value and returns the string unchanged when
        /// there is none. It is used for all three parameters, not only the GUID.
        /// </summary>
        private string ReplaceGuid(string queryString, string key, string value, string pattern)
        {
            if (Regex.IsMatch(queryString, pattern))
            {
                queryString = Regex.Replace(queryString, pattern, string.Format("{0}={1}", key, value));
            }
            return queryString;
        }

		private void RegisterClientScript()
		{
			ScriptHelper.RegisterScriptFile(Page, "/SPS/controls/Dialogs/Mediators/NavigatorContent/NavigatorContentMediatorBase.js", true);
		}
    }
}
