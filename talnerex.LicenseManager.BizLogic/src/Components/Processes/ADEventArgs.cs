/*
 * Event data that pairs a source filter kind with a set of object IDs; the one-argument
 * constructor presets the filter to Ids.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
	[Serializable]
	public class ADEventArgs : EventArgs
	{
		public ADEventArgs(ADSourceFilterType filter, Guid[] ids)
		{
			this._filter = filter;
			this._ids = ids;
		}

		public ADEventArgs(Guid[] ids)
			: this(ADSourceFilterType.Ids, ids) { }

		public ADSourceFilterType Filter
		{
			get { return this._filter; }
			set { this._filter = value; }
		}

		public Guid[] Ids
		{
			get { return this._ids; }
			set { this._ids = value; }
		}

		private ADSourceFilterType _filter;
		/// <summary>
		/// Either array may be null or empty; nothing here checks it.
		/// </summary>
		private Guid[] _ids;
	}
}
