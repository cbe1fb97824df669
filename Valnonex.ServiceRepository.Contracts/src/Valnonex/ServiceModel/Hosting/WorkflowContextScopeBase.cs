/*
 * Switches the current thread to a workflow context's principal and culture for the life of a
 * scope, and puts the thread's earlier values back on Dispose. The constructor saves the thread's
 * values first, then applies only those the context sets. A null extension or a null current
 * context leaves the thread unchanged. Dispose writes back to whichever thread calls it, so it
 * must run on the thread that built the scope.
 */
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using Valnonex.Workflows.Contracts;

namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>
    /// Runs the code inside it as the workflow's context: the thread takes the context's principal
    /// and culture (where set) until the scope is disposed, which puts back the thread's own.
    /// </summary>
    public class WorkflowContextScopeBase : IWorkflowContextScope
    {
        private readonly IPrincipal _principal;
        private readonly CultureInfo _culture;
        private readonly CultureInfo _uiCulture;
        private bool _disposed;

        public WorkflowContextScopeBase(IWorkflowContextExtention extention)
        {
            Extention = extention;
            _principal = Thread.CurrentPrincipal;
            _culture = Thread.CurrentThread.CurrentCulture;
            _uiCulture = Thread.CurrentThread.CurrentUICulture;

            IWorkflowContext current = extention == null ? null : extention.CurrentContext;
            if (current == null)
            {
                return;
            }
            if (current.Principal != null)
            {
                Thread.CurrentPrincipal = current.Principal;
            }
            if (!string.IsNullOrEmpty(current.CultureName))
            {
                // GetCultureInfo throws CultureNotFoundException for a name it does not know; a
                // known name such as "de-DE" becomes both the formatting culture and the UI
                // culture.
                CultureInfo culture = CultureInfo.GetCultureInfo(current.CultureName);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        public IWorkflowContextExtention Extention { get; private set; }

        public IWorkflowComponentDescriptor ComponentDescriptor
        {
            get { return Extention == null ? null : Extention.ComponentDescriptor; }
        }

        public void Dispose()
        {
            // A second Dispose returns here, so it cannot overwrite values changed on the thread
            // after the first.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Thread.CurrentPrincipal = _principal;
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }
}
