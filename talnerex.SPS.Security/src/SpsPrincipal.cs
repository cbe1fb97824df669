namespace talnerex.SPS.Security
{
	using System;
	using System.Security.Principal;
	using System.Threading;
	using Valnonex.Contracts.Common.Security;

	/// <summary>
	/// Principal des SPS. Der aktuelle Principal ist der des Threads (Thread.CurrentPrincipal);
	/// the data layer reads it as the platform principal (IM42Principal).
	/// </summary>
	[Serializable]
	public class SpsPrincipal : IM42Principal
	{
		private readonly SpsIdentity _identity;
		private readonly string[] _roles;
		private readonly SpsPrincipal _interactivePrincipal;

		public SpsPrincipal(SpsIdentity identity)
			: this(identity, new string[0])
		{
		}

		public SpsPrincipal(SpsIdentity identity, string[] roles)
			: this(identity, roles, null)
		{
		}

		/// <summary>
		/// Without an interactive principal the new principal is its own interactive principal. A
		/// built-in role, given by its number or name, is kept as its role id.
		/// </summary>
		internal SpsPrincipal(SpsIdentity identity, string[] roles, SpsPrincipal interactivePrincipal)
		{
			_identity = identity;
			_roles = roles == null ? null : Array.ConvertAll(roles, RoleId);
			_interactivePrincipal = interactivePrincipal ?? this;
		}

		/// <summary>
		/// The role id of a built-in role, as the data layer compares it (its SecurityConstants);
		/// any other role is already a role id.
		/// </summary>
		private static string RoleId(string role)
		{
			BuiltInRoles builtInRole;
			if (role == null || !Enum.TryParse(role, out builtInRole))
				return role;
			switch (builtInRole)
			{
				case BuiltInRoles.Administrators: return "a5d7b682-b211-4d94-a96d-8c57eedafdea";
				case BuiltInRoles.BizLayerRole: return "c94b9fd8-f594-4720-97b2-99a0edbfc7aa";
				case BuiltInRoles.AllowSystemPickupUpdate: return "77e96d25-606b-4f38-92dd-223d84bc8bfc";
				default: return role;
			}
		}

		/// <summary>
		/// Principal des Threads; null, wenn keiner gesetzt ist oder er kein SpsPrincipal ist.
		/// </summary>
		public static SpsPrincipal Current
		{
			get { return Thread.CurrentPrincipal as SpsPrincipal; }
		}

		public SpsIdentity Identity
		{
			get { return _identity; }
		}

		IIdentity IPrincipal.Identity
		{
			get { return _identity; }
		}

		IM42Identity IM42Principal.M42Identity
		{
			get { return _identity; }
		}

		IM42Principal IM42Principal.InteractivePrincipal
		{
			get { return _interactivePrincipal; }
		}

		/// <summary>
		/// The SPS identity carries no organisational unit or location; nothing reads them.
		/// </summary>
		Guid IM42Principal.OrgUnit
		{
			get { return Guid.Empty; }
		}

		Guid IM42Principal.Location
		{
			get { return Guid.Empty; }
		}

		/// <summary>
		/// The principal of the user who actually made the request. Security contexts replace the
		/// current principal's roles, but hand this one on unchanged.
		/// </summary>
		public SpsPrincipal InteractivePrincipal
		{
			get { return _interactivePrincipal; }
		}

		public string[] Roles
		{
			get { return _roles; }
		}

		/// <summary>
		/// Role ids are compared ignoring case, as GenericPrincipal does.
		/// </summary>
		public bool IsInRole(string role)
		{
			foreach (string current in _roles)
			{
				if (String.Equals(current, role, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
	}
}
