/*
 * Exposes an HTTP API under the route prefix below, whose endpoints mostly pass their query or
 * body values to one F4SDHelperService per controller and return its results for direct links,
 * ticket lists, ticket details, journal history and activity solutions. The first request to reach
 * Initialize sets up file logging, guarded by a static lock and flag that all controller instances
 * share, so later requests skip that step. The other endpoints answer a liveness probe, switch the
 * default logger between Debug and Info, and return log output through the helper.
 */
using LORDALIX.Logging;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using System.Net;
using System.ComponentModel.Design;
using LORDALIX.FASD.Base;

namespace LORDALIX.F4SD
{
    /// <summary>
    /// Plain data holders whose setters are internal, so only code in this assembly can fill them.
    /// </summary>
    internal class M42User
    {
        public Guid Id { get; internal set; }
        public Guid EOID { get; internal set; }
        public string Name { get; internal set; }
        public int State { get; internal set; }
    }

    internal class M42Account
    {
        public Guid Id { get; internal set; }
        public Guid EOID { get; internal set; }
        public int State { get; internal set; }
        public string UserPrincipalName { get; internal set; }
        public string Sid { get; internal set; }
    }

    [RoutePrefix("api/C4ITF4SDWebApi")]
    public class F4SDM42WebApiController : ApiController
    {
        /// <summary>
        /// Every constructor call overwrites this, so it holds the most recently constructed
        /// controller.
        /// </summary>
        public static F4SDM42WebApiController defaultInstance;
        
        public static bool IsInitialized { get; private set; } = false;
        private static object initLock = new object();


        internal readonly GlobalConfigurationProvider _globalConfigurationProvider;
        public readonly IJournalService _journalService;

        private readonly F4SDHelperService _f4stHelperService;
        
        public string BaseUrl { get { return Request.RequestUri.Scheme + "://" + Request.RequestUri.Host; } }
        public string EndpointBaseUrl { get { return BaseUrl + "/m42Services/api/c4itf4sd" + "webapi"; } }

        public F4SDM42WebApiController(IJournalService journalService)
        {
            defaultInstance = this;
            _journalService = journalService;
            _globalConfigurationProvider = GlobalConfigurationProvider.Instance;
            _f4stHelperService = new F4SDHelperService();
        }

        protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            try
            {
                // The lock makes the check and the flag update one step, so concurrent first
                // requests set up logging only once. If anything throws before the flag is set, it
                // stays false and the next request tries again.
                lock (initLock)
                {
                    if (IsInitialized)
                        return;
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    cLogManagerFile.CreateInstance(true, myAssembly);
                    var CM = MethodInfo.GetCurrentMethod();
                    cLogManager.LogMethodBegin(CM);
                    cLogManager.DefaultLogger.LogAssemblyInfo(myAssembly, LogLevels.Info);
                    IsInitialized = true;
                    cLogManager.LogMethodEnd(CM);
                }
            }
            catch
            {
                // logger might not be created yet - but always remember: try-catch your logger so you never break the app!
            }
        }


        [Route("getDirectLinkCreateTicket")]
        [HttpGet]
        public async Task<F4SDHelperService.DirectLink> getDirectLinkCreateTicket(string sid = "", string assetname = "")
        {
            await Task.Delay(0);
            return await _f4stHelperService.getDirectLinkCreateTicket(sid, assetname);
        }

        [Route("getDirectLinkF4SD")]
        [HttpGet]
        public async Task<string> getDirectLinkF4SD(Guid EOID, string Type)
        {
            return await _f4stHelperService.getDirectLinkF4SD(EOID, Type);
        }

        [Route("getTicketList")]
        [HttpGet]
        public async Task<List<cF4SDTicketSummary>> getTicketList(string sid, int hours)
        {
            return await _f4stHelperService.getTicketListByUser(new List<string>() { sid }, hours);
        }

        [Route("getTicketDetails")]
        [HttpGet]
        public async Task<cF4SDTicket> getTicketDetails(Guid objectId)
        {
            List<cF4SDTicket> ret = await _f4stHelperService.getTicketDetails(new List<Guid>() { objectId });

            // Only the first ticket is returned, and an empty result list gives null.
            return ret.Count > 0 ? ret[0] : null;
        }

        [Route("getTicketHistory")]
        [HttpGet]
        public async Task<List<cF4SDTicket.cTicketJournalItem>> getTicketHistory(Guid objectId)
            => await _f4stHelperService.GetJournalEntries(objectId);

        /// <summary>
        /// Answers 204 No Content when the helper reports success and 400 Bad Request otherwise;
        /// the id comes from the route and the HTML from the raw request body.
        /// </summary>
        [Route("updateActivitySolution/{objectId}")]
        [HttpPost]
        public async Task<HttpResponseMessage> updateActivitySolution(Guid objectId, [FromBody] string SolutionHtml)
            => new HttpResponseMessage() { StatusCode = await _f4stHelperService.updateActivitySolution(objectId, SolutionHtml) ? HttpStatusCode.NoContent : HttpStatusCode.BadRequest };

        /// <summary>
        /// Returns 204 with no body and touches no state, so it works as a cheap reachability
        /// check.
        /// </summary>
        [Route("isAlive")]
        [HttpGet]
        public HttpResponseMessage isAlive() => new HttpResponseMessage(HttpStatusCode.NoContent);

        [Route("loglevel")]
        [HttpGet]
        public async Task<string> setDebugMode(string debug = "0")
        {
            var CM = MethodInfo.GetCurrentMethod();
            cLogManager.LogMethodBegin(CM);
            try
            {
                await Task.Delay(0);
                // "1", or "true" in any letter case, selects Debug, and any other text such as "0"
                // or "yes" selects Info; a null value throws on ToLowerInvariant, and the catch
                // logs that before returning null.
                cLogManager.DefaultLogger.Manager.Level = (debug == "1" || debug.ToLowerInvariant() == "true") ? LogLevels.Debug : LogLevels.Info;
                // Returning the level lets the caller confirm which setting took effect.
                return cLogManager.DefaultLogger.Manager.Level.ToString();
            }
            catch (Exception ex)
            {
                cLogManager.LogException(ex, LogLevels.Error);
                return null;
            }
            finally
            {
                cLogManager.LogMethodEnd(CM);
            }
        }

        [Route("log")]
        [HttpGet]
        public HttpResponseMessage getLog(string download = "0", int count = 50, string filter = "")
        {
            try
            {
                // The download flag, count, filter and current request go to the helper unchanged,
                // and any exception it raises is logged and answered with null instead of
                // propagating.
                return _f4stHelperService.privGetLog(download, count, Request, filter);
            }
            catch (Exception exc)
            {
                cLogManager.LogException(exc, LogLevels.Error);
                return null;
            }
        }

    }
}
