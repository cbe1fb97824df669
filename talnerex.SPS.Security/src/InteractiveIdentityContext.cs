/*
 * Temporarily replaces the current SpsPrincipal's identity with its interactive principal's user
 * and puts the saved identity back on disposal. The constructor switches only when an interactive
 * principal exists and its user object ID differs from the current one. Restoring happens at most
 * once.
 */
using System;

namespace talnerex.SPS.Security
{
	/// <summary>
	/// Arbeitet im Kontext des tatsächlich anfragenden Benutzers.
	/// </summary>
	public sealed class InteractiveIdentityContext : IDisposable
	{
		/// <summary>
		/// These saved values are written back on dispose, and only when _isActive is true.
		/// </summary>
		private Guid _localBackupUserObjectID;
		private Guid _localBackupUserFragmentID;
		private string _localBackupUserName;
		private bool _isDisposed;
		private bool _isActive;

		public InteractiveIdentityContext()
		{
			_isDisposed = false;
			SpsPrincipal principal = SpsPrincipal.Current;
			if (principal != null && principal.InteractivePrincipal != null)
				if (principal.Identity.UserObjectID != principal.InteractivePrincipal.Identity.UserObjectID)
					SetUser(principal.InteractivePrincipal.Identity.UserObjectID, principal.InteractivePrincipal.Identity.UserFragmentID, principal.InteractivePrincipal.Identity.Name);
		}

		/// <summary>
		/// A second call would save the already switched identity, so dispose would restore that
		/// one instead.
		/// </summary>
		internal void SetUser(Guid userObjectID, Guid userFragmentID, string userName)
		{
			SpsPrincipal principal = SpsPrincipal.Current;
			if (principal != null)
			{
				_localBackupUserObjectID = principal.Identity.UserObjectID;
				_localBackupUserFragmentID = principal.Identity.UserFragmentID;
				_localBackupUserName = principal.Identity.Name;
				_isActive = true;

				principal.Identity.UserObjectID = userObjectID;
				principal.Identity.UserFragmentID = userFragmentID;
				principal.Identity.Name = userName;
			}
		}

		internal void Dispose(bool context)
		{
			if (!_isDisposed)
			{
				// This is set first, so repeated Dispose calls and the finalizer change nothing.
				_isDisposed = true;
				if (_isActive)
				{
					SpsPrincipal principal = SpsPrincipal.Current;
					// If no principal is current at disposal, nothing is restored and _isActive
					// stays true.
					if (principal != null)
					{
						principal.Identity.UserObjectID = _localBackupUserObjectID;
						principal.Identity.UserFragmentID = _localBackupUserFragmentID;
						principal.Identity.Name = _localBackupUserName;
						_isActive = false;
					}
				}
			}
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

		~InteractiveIdentityContext()
		{
			Dispose(false);
		}

		#endregion IDisposable Members
	}
}
