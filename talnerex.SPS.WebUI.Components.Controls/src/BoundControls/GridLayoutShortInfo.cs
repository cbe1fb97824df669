/*
 * Serializable pair holding a grid layout identifier and the time-stamp string given with it.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable]
	public class GridLayoutShortInfo
	{
		public Guid GridLayoutId;

		public string TimeStamp;

		public GridLayoutShortInfo(Guid gridLayoutId, string timeStamp)
		{
			this.GridLayoutId = gridLayoutId;
			this.TimeStamp = timeStamp;
		}
	}
}
