namespace talnerex.SPS.Security
{
	using System;

	/// <summary>
	/// Sicherheitskontext, der Sicherheitsvorkehrungen für die Client-Geschäftslogik aktiviert.
	/// </summary>
	public sealed class SpsBizLogicSecurityContext : SpsSecurityContext, IDisposable
	{
		public SpsBizLogicSecurityContext()
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			// The built-in role is passed as its integer value in string form. With no current
			// principal, nothing is set.
			if (principal != null)
				SetContext(new String[] { ((int)BuiltInRoles.BizLayerRole).ToString() });
		}

		#region IDisposable Members

		/// <summary>
		/// Setze den Sicherheitskontext zurück
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~SpsBizLogicSecurityContext()
		{
			Dispose(false);
		}

		#endregion
	}
}
