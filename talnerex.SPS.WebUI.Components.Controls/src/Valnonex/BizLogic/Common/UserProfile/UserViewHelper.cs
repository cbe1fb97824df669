using System;
using System.Web;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;

namespace Valnonex.BizLogic.Common.UserProfile
{
    /// <summary>
    /// The current user as the pages show it: the display expression of the user's SPSUserClassBase
    /// fragment, put into the format ("{0}"). Falls back to the login name when the user record can't be read.
    /// </summary>
    public class UserViewHelper
    {
        private readonly TraceContext _trace;
        private readonly string _format;

        public UserViewHelper(TraceContext trace, string format)
        {
            _trace = trace;
            _format = format;
        }

        public string GetCurrentUserName()
        {
            string name;
            try
            {
                name = Convert.ToString(ClassReader.GetValue("SPSUserClassBase", SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression")));
            }
            catch (Exception ex)
            {
                if (_trace != null)
                    _trace.Warn("UserViewHelper", "Display name of the current user not read", ex);
                name = SpsPrincipal.Current.Identity.Name;
            }
            return string.Format(_format, name);
        }
    }
}
