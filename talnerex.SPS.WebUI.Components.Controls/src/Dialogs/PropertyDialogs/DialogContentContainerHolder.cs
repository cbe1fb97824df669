using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// Holds the content of a property dialog: the user control of the current tab (CurrentContent,
    /// a control url), by default the first tab of the dialog object's type.
    /// </summary>
    public class DialogContentContainerHolder : PropertyDialogUserControl, IDialogContentContainerHolder
    {
        protected HtmlGenericControl Content;

        public string CurrentContent
        {
            get { return (ViewState["CurrentContent"] as string) ?? ReceiveFirstContent(LoadTabs(DataObject.TypeID)); }
            set
            {
                ViewState["CurrentContent"] = value;
                ChildControlsCreated = false;
            }
        }

        /// <summary>The type's tabs grouped by NodeType, each group in Position order.</summary>
        public static Dictionary<int, List<DialogTabInfo>> LoadTabs(Guid objectTypeID)
        {
            return PrintDialogContentContainerHolder.LoadTabs(objectTypeID);
        }

        /// <summary>
        /// Control url of the first tab: the first one of the lowest node type; null without tabs.
        /// </summary>
        public static string ReceiveFirstContent(Dictionary<int, List<DialogTabInfo>> tabs)
        {
            if (tabs == null)
                return null;
            var first = tabs.Where(group => group.Value != null && group.Value.Count != 0).OrderBy(group => group.Key).FirstOrDefault();
            return first.Value == null ? null : first.Value[0].ControlUrl;
        }

        protected override void CreateChildControls()
        {
            string currentContent = CurrentContent;
            if (Content != null && !string.IsNullOrEmpty(currentContent))
            {
                Content.Controls.Clear();
                Control control = Page.LoadControl(currentContent);
                control.ID = "ContentUserContol" + ((uint)currentContent.GetHashCode()).ToString();
                Content.Controls.Add(control);
            }
            base.CreateChildControls();
        }
    }
}
