#region using

using System;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Assignment;

#endregion

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Assignment
{
	/// <summary>
	/// One demand row as read for assignment: its counts, target, software and license model data,
	/// with ownership taken from the demand's location, OU and cost center.
	/// </summary>
	public class LicenseDemandAssignmentInfo : AssignmentInfo
	{
		/// <summary>
		/// Gets or sets count of license missing assigned for assets
		/// </summary>
		public int Count { get; set; }
		/// <summary>
		/// Gets or sets count of license missing for demands
		/// </summary>
		public int MissingCount { get; set; }
		/// <summary>
		/// Gets or sets count of license assigned for demands
		/// </summary>
		public int AssignedCount { get; set; }
		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		public Guid Target { get; set; }

		/// <summary>
		/// Gets or sets the target computer.
		/// </summary>
		/// <value>The target computer.</value>
		public Guid TargetComputer { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the demand for the license refers to an anoymous license. 
		/// </summary>
		public bool Anonymous { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the license is recalculated auto.
		/// </summary>
		/// <value>The license is recalculated auto.</value>
		public bool RecalculateCountAutomatically { get; set; }

		/// <summary>
		/// Gets or sets the LicenseModel that was assigned when the Demand add was changed to a consolidating LicenseModel.
		/// </summary>
		public Guid OriginalLicenseModel { get; set; }		

		/// <summary>
		/// Gets or sets the assigned user.
		/// </summary>
		/// <value>
		/// The assigned user.
		/// </value>
		public Guid AssignedUser { get; set; }

		/// <summary>
		/// Initializes a new instance of the class
		/// </summary>
		/// <param name="typeId">Type id.</param>
		/// <param name="objId">Object id.</param>
		/// <param name="id">Id.</param>
		public LicenseDemandAssignmentInfo(Guid typeId, Guid objId, Guid id) : base(typeId, objId, id) { }



	}
}
