/*
 * Serializable pair holding a nullable class identifier and the time-stamp string given with it.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
	[Serializable]
	public class GridClassShortInfo
	{
		public Guid? ClassId;

		public string TimeStamp;

		public GridClassShortInfo(Guid? classId, string timeStamp)
		{
			this.ClassId = classId;
			this.TimeStamp = timeStamp;
		}
	}
}
