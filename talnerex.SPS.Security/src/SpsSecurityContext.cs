namespace talnerex.SPS.Security
{
	using System;
	using System.Security.Principal;
	using System.Threading;

	/// <summary>
	/// Basis der Sicherheitskontexte: setzt für die Dauer eines using-Blocks einen Principal mit
	/// anderen Rollen als aktuellen Principal und stellt beim Dispose den vorherigen wieder her.
	/// </summary>
	public abstract class SpsSecurityContext
	{
		private IPrincipal _previousPrincipal;
		private bool _isActive;
		private bool _isDisposed;

		/// <summary>
		/// Replaces the thread principal by one with the same identity and interactive principal
		/// but the given roles. Does nothing without a current SpsPrincipal.
		/// </summary>
		protected void SetContext(string[] roles)
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			if (principal != null)
			{
				_previousPrincipal = Thread.CurrentPrincipal;
				Thread.CurrentPrincipal = new SpsPrincipal(principal.Identity, roles, principal.InteractivePrincipal);
				_isActive = true;
			}
		}

		/// <summary>
		/// Restores the previous principal once. From the finalizer (disposing false) nothing is
		/// restored: it runs on the finalizer thread, not on the thread the context was set on.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
				if (disposing && _isActive)
				{
					Thread.CurrentPrincipal = _previousPrincipal;
					_isActive = false;
				}
			}
		}
	}
}
