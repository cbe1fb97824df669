namespace Valnonex.ServiceRepository.Contracts
{
    using System;

    using Valnonex.ServiceRepository.Contracts.DataContracts;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>Defines the service contract for configuration administration service</summary>
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface IConfigurationService
    {
        #region Operations
        /// <summary>
        /// Checks if a certain license feature is enabled
        /// </summary>
        /// <param name="certificateName">the license feature name</param>
        /// <returns>true, if feature is enabled, otherwise false</returns>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "IsLicensed?name={certificateName}", RequestFormat = WebMessageFormat.Json)]
        bool IsLicensed(string certificateName);

        /// <summary>
        /// Gets the help url of the installed application
        /// </summary>
        /// <returns>help url according and sensitive to the passed language</returns>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "GetHelpUrl?lang={lang}", RequestFormat = WebMessageFormat.Json)]
        string GetHelpUrl(string lang);

        /// <summary>
        /// Is Platform in developer mode
        /// </summary>
        /// <returns>true, if developer mode is enabled, otherwise false</returns>
        [OperationContract()]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json)]
        bool IsDeveloperMode();

        /// <summary>
        /// Returns the list of languages/cultures localized in the engine which are supported by the console
        /// </summary>
        /// <returns>an array of supported cultures</returns>
        [OperationContract()]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SupportedCultureInfo[] SupportedConsoleCultures();

        /// <summary>
        /// Stores the given user culture in the database
        /// </summary>
        /// <param name="culture">as SupportedCultureInfo</param>
        [OperationContract()]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void SetUserConsoleCulture(SupportedCultureInfo culture);

        /// <summary>
        /// Resolves all allowed actions for a resource
        /// </summary>
        /// <param name="objectId">The resource instance id.</param>
        /// <param name="objectTypeId">The resource type id.</param>
        /// <returns>an array of all allowed actions with information about the activity and its availability for the current user</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetObjectAllowedActions?id={objectId}&typeId={objectTypeId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ActionTaskInfo[] GetObjectAllowedActions(Guid objectId, Guid objectTypeId);

        /// <summary>
        /// Resolved the tabulator permissions for the current user
        /// </summary>
        /// <param name="tabulatorIds">keys of tabulators</param>
        /// <returns>the permissions for each tabulator key</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TabulatorSecurityInfo[] GetTabulatorPermissions(Guid[] tabulatorIds);

        /// <summary>
        /// Reloads a pickup table in the Cache
        /// </summary>
        /// <param name="pickupName">Pickup name</param>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void ReloadPickupTable(string pickupName);

        /// <summary>
        /// Reloads global configurations in the Cache
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void ReloadGlobalConfiguration();

        /// <summary>
        /// Invalidates cached data for a user
        /// </summary>
        /// <param name="id">the user id</param>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
        void InvalidateUser(Guid id);

        #endregion
    }
}
