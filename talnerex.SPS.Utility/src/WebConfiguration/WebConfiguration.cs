using System.Web.Configuration;

namespace talnerex.SPS.Utility.WebConfiguration
{
    /// <summary>
    /// This class get web.config section
    /// </summary>
    public abstract class WebConfiguration
    {
        /// <summary>
        /// Zero means "not read yet", so a configured value of zero also falls back to the default.
        /// </summary>
        private static int _requestLimit   = 0;
        private static int _sessionTimeout = 0;

        private const  int _requestDefault = 4096;
        private const  int _timeoutDefault = 20;

        /// <summary>
        /// Gets maximum request length parameter in web.config.
        /// </summary>
        /// <value>
        /// The value passing in web.config
        /// or a default value defineb in constant _requestDefault
        /// </value>
        public static int RequestLimit
        {
            get
            {
                // Read once and cached for the process; later changes to web.config are not picked
                // up here.
                if (_requestLimit == 0)
                {
                    HttpRuntimeSection section =
                        WebConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
                    if (section != null)
                    {
                        // MaxRequestLength is in kilobytes, so the default 4096 means 4 MB.
                        _requestLimit = section.MaxRequestLength;
                    }
                    if (_requestLimit == 0)
                    {
                        _requestLimit = _requestDefault;
                    }
                }
                return _requestLimit;
            }
        }

        /// <summary>
        /// Gets session timeout paramter in web.config 
        /// </summary>
        /// <value>
        /// The value passed in web.config
        /// or a default value defineb in constant _timeoutDefault
        /// </value>
        public static int SessionTimeout
        {
            get
            {
                if (_sessionTimeout == 0)
                {
                    SessionStateSection section =
                         WebConfigurationManager.GetSection("system.web/sessionState") as SessionStateSection;
                    if (section != null)
                    {
                        // Convert.ToInt32 rounds fractional minutes, e.g. 90 seconds gives 2.
                        _sessionTimeout = System.Convert.ToInt32(section.Timeout.TotalMinutes);
                    }
                    if (_sessionTimeout == 0)
                    {
                        _sessionTimeout = _timeoutDefault;
                    }
                }
                return _sessionTimeout;
            }
        }

    }

}
