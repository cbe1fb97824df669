/*
 * Keeps a sorted private copy of a principal's role strings so two role sets compare equal
 * whatever their input order. It also caches an order-independent hash when constructed and tests
 * membership of a role id by parsing each entry as a Guid.
 */
using System;

namespace talnerex.SPS.DataLayer.Security
{
	internal class RoleArray
	{
		private readonly String[] orderedRoles;
		private int hash;
        public RoleArray(String[] roles)
		{
			if (roles != null)
			{
				orderedRoles = (String[]) roles.Clone();
				System.Array.Sort(orderedRoles);
			}
			else
				orderedRoles = null;
			hash = 0;
			CalulateHash();
	}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return orderedRoles.GetEnumerator();
		}

		public override int GetHashCode()
		{
			return hash;
		}

		public override bool Equals(Object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			RoleArray a = (RoleArray)obj;
			if (orderedRoles == null || a.orderedRoles == null)
				return false;
			if (orderedRoles.Length != a.orderedRoles.Length)
				return false;

			for (int i = 0; i < orderedRoles.Length; i++)
			{
				if (orderedRoles[i] != a.orderedRoles[i])
				{
					return false;
				}
			}
			return true;
		}
         
		/// <summary>
		/// XOR of the non-null entries' hashes gives the same result in any order. A zero result,
		/// for example from an empty array, falls back to the object's identity hash.
		/// </summary>
		private void CalulateHash()
		{
			if (orderedRoles == null || orderedRoles.Length == 0)
				hash = base.GetHashCode();
			else
			{
				for (int i=0; i < orderedRoles.Length; i++)
				{
					if (orderedRoles[i] != null)
					{
						if (hash == 0)
							hash = orderedRoles[i].GetHashCode();
						else
							hash ^= orderedRoles[i].GetHashCode();
					}
				}
			}
			if (hash == 0)
				hash = base.GetHashCode();
		}

		public bool ContainsRole(Guid roleID)
		{
			// A null array throws here. Every entry must be Guid text, because new Guid throws on
			// anything else.
			foreach (String roleString in orderedRoles)
			{
				var currentRoleID = new Guid(roleString);
				
				if (currentRoleID == roleID)
				{	
					return true;
				}
			}
			return false;
		}
	}
}
