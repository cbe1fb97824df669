using System;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
	/// <summary>
	/// Values are separate bits and may be combined in one recovery run.
	/// </summary>
	[Flags]
	public enum RecoveryAction
	{
	    /// <summary>
	    /// Call recovery methods for objects that were deleted (shouId = -1)
	    /// </summary>
	    RecoverDeletedObjects = 0x1,

        /// <summary>
        /// Remove all broken objects
        /// </summary>
        Remove = 0x2,

		/// <summary>
		/// Change object state from draft or other to active
		/// </summary>
		ReactivateObjectsInWrongState = 0x4
	}
}
