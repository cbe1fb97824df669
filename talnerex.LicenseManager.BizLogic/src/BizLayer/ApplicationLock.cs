using System;
using System.Collections.Generic;

namespace talnerex.SPS.BizLayer.ApplicationLocks
{
	/// <summary>
	/// Lock on a set of objects held on behalf of a process. TrySet takes all objects or none;
	/// Release frees the objects this instance holds.
	/// </summary>
	public class ApplicationLock
	{
		private static readonly Dictionary<Guid, ApplicationLock> _locked = new Dictionary<Guid, ApplicationLock>();

		private readonly Guid[] _objectIds;

		private bool _isSet;

		public ApplicationLock(Guid[] objectIds, Guid processId)
		{
			_objectIds = objectIds ?? new Guid[0];
			ProcessId = processId;
		}

		public Guid ProcessId { get; private set; }

		public bool TrySet()
		{
			lock (_locked)
			{
				foreach (Guid objectId in _objectIds)
				{
					ApplicationLock holder;
					if (_locked.TryGetValue(objectId, out holder) && holder != this)
					{
						return false;
					}
				}
				foreach (Guid objectId in _objectIds)
				{
					_locked[objectId] = this;
				}
				_isSet = true;
				return true;
			}
		}

		public void Release()
		{
			lock (_locked)
			{
				if (!_isSet)
				{
					return;
				}
				foreach (Guid objectId in _objectIds)
				{
					ApplicationLock holder;
					if (_locked.TryGetValue(objectId, out holder) && holder == this)
					{
						_locked.Remove(objectId);
					}
				}
				_isSet = false;
			}
		}
	}
}
