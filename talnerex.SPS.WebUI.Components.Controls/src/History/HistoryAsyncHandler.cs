/*
 * Answers an asynchronous HTTP request with the text true or false, telling whether a History
 * worker can be obtained from the engine proxy. BeginProcessRequest runs ProcessRequest through a
 * delegate's BeginInvoke, and ProcessRequest waits two seconds before writing the lowercased
 * result of IsEngineAvailable.
 */
using System.Web;
using System.Web.SessionState;
using System.Threading;
using talnerex.SPS.Engines;
using talnerex.SPS.Engines.Workers.History;

namespace talnerex.SPS.WebUI.Components.Controls.History
{
    public class HistoryAsyncHandler : IHttpAsyncHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            Thread.Sleep(2000);
            context.Response.Write(IsEngineAvailable().ToString().ToLower());
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public System.IAsyncResult BeginProcessRequest(HttpContext context, System.AsyncCallback cb, object extraData)
        {
            ProcessRequestDelegate d = ProcessRequest;
            // The callback and state go to BeginInvoke, so ASP.NET is notified when ProcessRequest
            // finishes.
            return d.BeginInvoke(context, cb, extraData);
        }

        public void EndProcessRequest(System.IAsyncResult result)
        {
        }

        /// <summary>
        /// Checks whether the History engine is available or not.
        /// </summary>
        public bool IsEngineAvailable()
        {
            IHistory hist = null;

            try
            {
                // Any exception from GetWorker counts as unavailable; a returned null still passes
                // the cast and yields true.
                hist = (IHistory)EngineProxy.GetWorker(typeof(IHistory));
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
