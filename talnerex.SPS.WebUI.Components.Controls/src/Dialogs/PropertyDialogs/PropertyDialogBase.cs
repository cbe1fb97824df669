namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
    /// <summary>
    /// A property dialog page: what it is opened for (SPSDialogInfo) is read from its request once.
    /// </summary>
    public abstract class PropertyDialogBase : DataObjectDlg
    {
        private PropertyDialogInfo _dialogInfo;

        public PropertyDialogInfo SPSDialogInfo
        {
            get { return _dialogInfo ?? (_dialogInfo = new DataRequestHelper(this).PropertyDialogInfo); }
        }
    }
}
