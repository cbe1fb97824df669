/*
 * Plain holder that pairs a column sorting object with a grid layout base object so both can be
 * passed around together.
 */
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	public class GridLayoutInfo
	{
		public ContentGridColumnSorting ContentGridColumnSorting;

		public ContentGridLayoutBase ContentGridLayoutBase;

		public GridLayoutInfo(ContentGridColumnSorting contentGridColumnSorting, ContentGridLayoutBase contentGridLayoutBase)
		{
			this.ContentGridColumnSorting = contentGridColumnSorting;
			this.ContentGridLayoutBase = contentGridLayoutBase;
		}
	}
}
