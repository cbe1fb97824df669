namespace talnerex.SPS.Security
{
	using System;
	using System.Security.Principal;
	using Valnonex.Contracts.Common.Security;

	/// <summary>
	/// Identität eines SPS Benutzers bzw. des Systems (leere IDs).
	/// </summary>
	[Serializable]
	public class SpsIdentity : IM42Identity
	{
		public SpsIdentity(string loginName, Guid userFragmentId, Guid securityFragmentId, Guid businessLogicToken, Guid engineToken)
		{
			Name = loginName;
			UserFragmentID = userFragmentId;
			SecurityFragmentID = securityFragmentId;
			BusinessLogicToken = businessLogicToken;
			EngineToken = engineToken;
		}

		/// <summary>
		/// Identität des aktuellen Principals; null, wenn der Thread keinen SpsPrincipal hat.
		/// </summary>
		public static SpsIdentity Current
		{
			get
			{
				SpsPrincipal principal = SpsPrincipal.Current;
				return principal != null ? principal.Identity : null;
			}
		}

		public string Name { get; set; }

		public Guid UserFragmentID { get; set; }

		/// <summary>
		/// Not part of the constructor; empty until set (see InteractiveIdentityContext).
		/// </summary>
		public Guid UserObjectID { get; set; }

		public Guid SecurityFragmentID { get; private set; }

		public Guid BusinessLogicToken { get; private set; }

		public Guid EngineToken { get; private set; }

		public string AuthenticationType
		{
			get { return "SPS"; }
		}

		/// <summary>
		/// Like GenericIdentity: authenticated when a name is given.
		/// </summary>
		public bool IsAuthenticated
		{
			get { return !String.IsNullOrEmpty(Name); }
		}

		/// <summary>
		/// An SPS identity is the platform's own user (or the system); as the contract says, only
		/// when authenticated.
		/// </summary>
		public bool IsM42User
		{
			get { return IsAuthenticated; }
		}
	}
}
