namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
	public partial class UserProfile
	{
		protected global::Telerik.Web.UI.RadScriptManager ScriptManager;
		protected global::talnerex.SPS.WebUI.Components.Controls.ComboBoxes.ImagedComboBox Language;
		protected global::System.Web.UI.WebControls.DropDownList Currency;
		protected global::talnerex.SPS.WebUI.Components.Controls.ComboBoxes.ImagedComboBox MailLanguage;
		protected global::System.Web.UI.WebControls.DropDownList MailSignature;
		protected global::System.Web.UI.WebControls.DropDownList ResultsPerPage;
		protected global::System.Web.UI.WebControls.DropDownList WorkingDayStart;
		protected global::System.Web.UI.WebControls.DropDownList WorkingDayEnd;
		protected global::System.Web.UI.WebControls.Button btnReset;
		protected global::System.Web.UI.WebControls.ImageButton UserPhoto;
		protected global::System.Web.UI.HtmlControls.HtmlInputHidden UserPhotoUploadFolder;
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl DetailsTable;
	}
}
