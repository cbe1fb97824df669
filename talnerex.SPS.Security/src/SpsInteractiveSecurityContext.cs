namespace talnerex.SPS.Security
{
	using System;

	/// <summary>
	/// Sicherheitkontext, der die Sicherheis eines authentifzierten Benutzer beinhaltet. Logische Sicherheitsrollen werden
	/// in dieser Klasse nicht berücksichtigt! Dieser Konext wird benutzt, wenn im Grunde genommen keine Sicherheitsabfragen
	/// gemacht werden. Dieser Sicherheitskontext wird 
	/// z.B. beim Zugriff auf ein BizObjekt von der 
	/// GUI angelegt.
	/// </summary>
	public sealed class SpsInteractiveSecurityContext : SpsSecurityContext, IDisposable
	{
		public SpsInteractiveSecurityContext()
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			// This uses the interactive user's own roles rather than a built-in role. Without a
			// current or interactive principal, no context is set.
			if (principal != null && principal.InteractivePrincipal != null)
				SetContext(principal.InteractivePrincipal.Roles);
		}

		#region IDisposable Members

		/// <summary>
		/// Setze den Sicherheitskontext zurück
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// This keeps the finalizer from resetting the context a second time.
			GC.SuppressFinalize(this);
		}

		~SpsInteractiveSecurityContext()
		{
			Dispose(false);
		}

		#endregion
	}
}
