using System;
using System.Net;
using talnerex.SPS.WebUI.Components.ReportingService2008;

namespace Valnonex.ReportingServices.Services
{
    /// <summary>
    /// Facts about the report server at the url: ServerInfo is the version header of its answer to a listing
    /// of the root folder; null when the server can't be reached.
    /// </summary>
    public class ReportServerManagement
    {
        private readonly string _serverUrl;
        private ServerInfoHeader _serverInfo;

        public ReportServerManagement(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public ServerInfoHeader ServerInfo
        {
            get
            {
                if (_serverInfo != null)
                    return _serverInfo;
                try
                {
                    var service = new ReportingService2005 { Url = _serverUrl + "ReportService2005.asmx", Credentials = CredentialCache.DefaultCredentials };
                    service.ListChildren("/", false);
                    _serverInfo = service.ServerInfoHeaderValue;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
                return _serverInfo;
            }
        }
    }
}
