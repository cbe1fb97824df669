/*
 * Gives the base content path helper the multiple-dialog container page as its URL, passing the
 * dialog info and any extra query string straight through.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	public class MultipleContentPathHelper : ContentPathHelper
	{
		private readonly string _contentPath = "/SPS/Controls/Dialogs/PropertyDialogs/MultipleDialogContentContainer.aspx";

		public MultipleContentPathHelper(PropertyDialogInfo info)
			: base(info)
		{ }
		public MultipleContentPathHelper(PropertyDialogInfo info, string additionalQueryString)
			: base(info, additionalQueryString)
		{ }

		protected override string ContentPathURL
		{
			get { return _contentPath; }
		}
	}
}
