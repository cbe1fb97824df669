using System;
using System.Web.UI.HtmlControls;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// The content page of a property dialog (DialogContentContainer.aspx, opened for the ObjectTypeID,
    /// ObjectID and Action of its query): the dialog table holds the DialogContentContainerHolder, which
    /// shows the current tab of the object. The page theme comes from the query (PageTheme), else the
    /// site's. With RequiresContext (the default) the task data context handed in the query becomes the
    /// page's context.
    /// </summary>
    public class DialogContentContainer : PropertyDialogBase
    {
        protected HtmlTable BaseDialogTable;
        protected HtmlGenericControl ContentHolderContainer;
        protected DialogContentContainerHolder ContentHolder;

        public DialogContentContainer()
        {
            RequiresContext = true;
        }

        public bool RequiresContext { get; set; }

        public override IDialogContentContainerHolder Content
        {
            get { return ContentHolder; }
            set { ContentHolder = (DialogContentContainerHolder)value; }
        }

        /// <summary>Css class of the dialog's main table.</summary>
        protected virtual string BaseDialogTableStyle
        {
            get { return "BaseDialogTableStyle"; }
        }

        /// <summary>Css class of the element around the content holder.</summary>
        protected virtual string DialogContentContainerHolderStyle
        {
            get { return "DialogContentContainerHolderStyle"; }
        }

        /// <summary>Sets the page theme; an empty name keeps the current one.</summary>
        public void InitUserTheme(string themeName)
        {
            if (!string.IsNullOrEmpty(themeName))
                Theme = themeName;
        }

        protected override void OnPreInit(EventArgs e)
        {
            InitUserTheme(Request.QueryString["PageTheme"]);
            base.OnPreInit(e);
        }

        protected override void OnInit(EventArgs e)
        {
            if (RequiresContext)
                PageContext = ParseInputContext();
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (BaseDialogTable != null)
                BaseDialogTable.Attributes["class"] = BaseDialogTableStyle;
            if (ContentHolderContainer != null)
                ContentHolderContainer.Attributes["class"] = DialogContentContainerHolderStyle;
        }
    }
}
