/*
 * Runs code as a system identity. The constructor saves the thread's principal and installs one
 * carrying BizLayerRole and Administrators, and Dispose restores the saved one. Wrap it in a using
 * block so a throw inside still restores the principal.
 */
using System;
using System.Security.Principal;
using System.Threading;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Services
{
    class BizLogicIngestionSecurityContext : IDisposable
    {
        private readonly IPrincipal _previousPrincipal;
        private bool _disposed = false;

        public BizLogicIngestionSecurityContext()
        {
            _previousPrincipal = Thread.CurrentPrincipal;

            var principal = new SpsIdentity("System", Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty);

            var roles = new[] { BuiltInRoles.BizLayerRole.ToString(), BuiltInRoles.Administrators.ToString() };

            Thread.CurrentPrincipal = new SpsPrincipal(principal, roles);

            _disposed = false;
        }

        public void Dispose()
        {
            if (_disposed == false)
            {
                _disposed = true;
                // The flag makes repeat Dispose calls do nothing.
                Thread.CurrentPrincipal = _previousPrincipal;
            }
        }
    }
}
