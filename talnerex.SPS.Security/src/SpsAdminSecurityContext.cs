namespace talnerex.SPS.Security
{
	using System;

	/// <summary>
	/// Sicherheitskontext, der alle Änderungen am SPS Form-Objekt zur Ausführung zulässt.
	/// </summary>
	public sealed class SpsAdminSecurityContext : SpsSecurityContext, IDisposable
	{
		public SpsAdminSecurityContext()
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			// The role is passed as the numeric value of Administrators, as a string. Nothing is
			// set without a current principal.
			if (principal != null)
				SetContext(new String[] { ((int)BuiltInRoles.Administrators).ToString() });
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

		~SpsAdminSecurityContext()
		{
			Dispose(false);
		}

		#endregion
	}
}
