namespace talnerex.SPS.Security
{
	using System;
	using System.Security.Principal;
	using System.Threading;

	/// <summary>
	/// Principal des SPS. Der aktuelle Principal ist der des Threads (Thread.CurrentPrincipal).
	/// </summary>
	[Serializable]
	public class SpsPrincipal : IPrincipal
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
		/// Without an interactive principal the new principal is its own interactive principal.
		/// </summary>
		internal SpsPrincipal(SpsIdentity identity, string[] roles, SpsPrincipal interactivePrincipal)
		{
			_identity = identity;
			_roles = roles;
			_interactivePrincipal = interactivePrincipal ?? this;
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
