using System;
using System.Runtime.Serialization;
using Ajax;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// This is the JSON shape posted by the client. Only WhereClause is carried.
    /// </summary>
    [DataContract]
    public class PortalTextBoxLinkInfo
    {
        private string _whereClause;

        [DataMember]
        public string WhereClause
        {
            get { return _whereClause; }
            set { _whereClause = value; }
        }
    }

    /// <summary>
    /// This wraps the link info so that TaskManager can hold it as a context.
    /// </summary>
    public class PortalTextBoxLinkContext : DataContext
    {
        private PortalTextBoxLinkInfo _portalTextBoxLinkInfo;

        public PortalTextBoxLinkContext(PortalTextBoxLinkInfo portalTextBoxLinkInfo)
        {
            _portalTextBoxLinkInfo = portalTextBoxLinkInfo;
        }

        public PortalTextBoxLinkInfo PortalTextBoxLinkInfo
        {
            get { return _portalTextBoxLinkInfo; }
            set { _portalTextBoxLinkInfo = value; }
        }
    }

    public class ContextHelper
    {
        /// <summary>
        /// Stores a passed object in the memory cache associated with a GUID. The returned GUID
        /// is passed to the target page via a query parameter to retrieve th stored context afterwards.
        /// This only works for applications with InProc Sessions as it relies on a session entry.
        /// </summary>
        /// <param name="contextData">The context data.</param>
        /// <returns></returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)] // need access to session state
        public static Guid SaveTextBoxLinkContext(string contextData)
        {
            // The JSON must match PortalTextBoxLinkInfo's data contract.
            PortalTextBoxLinkInfo info = new DataContractJsonSerializer().GetJsonData<PortalTextBoxLinkInfo>(contextData);

            PortalTextBoxLinkContext context = new PortalTextBoxLinkContext(info);
            // The returned GUID is the only key to the held context, and the page that reads it
            // needs the same in-process session.
            return TaskManager.Instance.HoldContext(context);
        }
    }
}
