namespace talnerex.SPS.Security
{
	using System;

	/// <summary>
	/// Sicherheitskontext, der alle Änderungen am PickupIssue-Objekt zur Ausführung zulässt.
	/// </summary>
	public sealed class SpsSystemPickupUpdateContext : SpsSecurityContext, IDisposable
	{
		public SpsSystemPickupUpdateContext()
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			// The built-in role is passed as its integer value in string form. With no current
			// principal, nothing is set.
			if (principal != null)
				SetContext(new String[] { ((int)BuiltInRoles.AllowSystemPickupUpdate).ToString() });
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

		~SpsSystemPickupUpdateContext()
		{
			Dispose(false);
		}

		#endregion
	}
}
