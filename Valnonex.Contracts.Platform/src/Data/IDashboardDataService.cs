using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.Contracts.Platform.DataSource;
using Valnonex.Contracts.Platform.DataSource.HistoryDataSource;
using Valnonex.Contracts.Platform.Dashboard;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Service for querying dashboard definition and data.
    /// </summary>
    [ServiceContract(Namespace = "http://Valnonex.de")]
    [ServiceKnownType(typeof(HistoryData))]
    [ServiceKnownType(typeof(DashboardLayoutItem))]
    [ServiceKnownType(typeof(DashboardDefinitionInfo))]
    [ServiceKnownType(typeof(DashboardWidgetFullDefinitionInfo))]

    [ServiceKnownType(typeof(SqlQueryDataSource))]
    [ServiceKnownType(typeof(RestDataSource))]
    [ServiceKnownType(typeof(JsonDataSource))]
    [ServiceKnownType(typeof(HistoryDataSource))]

    [ServiceKnownType(typeof(DashboardWidgetFullDefinitionInfo))]

    [ServiceKnownType(typeof(JsonDataRow))]
    [ServiceKnownType(typeof(JsonDataSet))]
    [ServiceKnownType(typeof(JsonDataRow[]))]
    [ServiceKnownType(typeof(ColorSchema))]
    [ServiceKnownType(typeof(DashboardCategory))]
    public interface IDashboardDataService
    {
        /// <summary>
        /// Get full widget definition.
        /// </summary>
        /// <param name="widgetId">Widget definition id.</param>
        /// <returns>Full widget definition.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "FullWidgetDefinition?widgetId={widgetId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DashboardWidgetFullDefinitionInfo FullWidgetDefinition(string widgetId);

        /// <summary>
        /// Get widget template definitions.
        /// </summary>
        /// <returns>Widget templates</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetWidgetTemplates", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<DashboardWidgetTemplate> GetWidgetTemplates();

        /// <summary>
        /// Pushes history data
        /// </summary>
        /// <param name="token">Token for upload history data</param>
        /// <param name="data">History data</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "PushHistoryData?token={token}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void PushHistoryData(Guid token, HistoryData data);

        /// <summary>
        /// Put dashboard widget definition.
        /// </summary>
        /// <param name="dashboardDefinition">Updated Dashboard definition.</param>
        /// <returns>Updated dashboard definition.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "PutDashboardWidgetDefinition")]
        DashboardWidgetFullDefinitionInfo PutDashboardWidgetDefinition(DashboardWidgetFullDefinitionInfo dashboardDefinition);

        /// <summary>
        /// Get Categories
        /// </summary>
        /// <returns>Categories</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardCategories", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DashboardCategory[] GetDashboardCategories();

        /// <summary>
        /// Query data source by id
        /// </summary>
        /// <param name="datasourceId">Data source id.</param>
        /// <returns>JSON-data loaded from the datasource.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "QueryDataSourceById?datasourceId={datasourceId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        System.IO.Stream QueryDataSourceById(Guid datasourceId);

        /// <summary>
        /// Query data source by type and definition
        /// </summary>
        /// <param name="type">Data source type.</param>
        /// <param name="descriptor">Data source definition.</param>
        /// <returns>JSON-data loaded from the datasource.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "QueryDataSource?type={type}", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        System.IO.Stream QueryDataSource(int type, string descriptor);

        /// <summary>
        /// Get existing dashboard defintions for specific category
        /// </summary>
        /// <param name="categoryId">Category Id</param>
        /// <returns>List of dashboard definitions</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardDefinitions?categoryId={categoryId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DashboardDefinitionInfo[] GetDashboardDefinitions(Guid categoryId);

        /// <summary>
        /// Gets typified color schema
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardThemes", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ColorSchema[] GetDashboardThemes();
        
        /// <summary>
        /// Update dashboard category 
        /// </summary>
        /// <param name="categoryId">category Id</param>
        /// <param name="categoryInfo">category info</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateDashboardCategory?categoryId={categoryId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateDashboardCategory(Guid categoryId, DashboardCategory categoryInfo);

        /// <summary>
        /// Update dashboard widget layout
        /// </summary>
        /// <param name="categoryId">Id of dashlet category</param>
        /// <param name="global">Indicate if global layout</param>
        /// <param name="items">Layout</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateDashboardLayout?categoryId={categoryId}&global={global}")]
        void UpdateDashboardLayout(Guid categoryId, bool global, DashboardLayoutItem[] items);

        /// <summary>
        /// Puts dashboard color schema
        /// </summary>
        /// <param name="theme"></param>
        [OperationContract]
        [WebInvoke(Method = "POST",  RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "PutDashboardThemes")]
        ColorSchema PutDashboardThemes(ColorSchema theme);

        /// <summary>
        /// Check if current use has edit permissions
        /// </summary>
        /// <returns>true - if has permissions; false otherwise</returns>
        [OperationContract]
        [WebGet(UriTemplate = "HasEditPermissions", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool HasEditPermissions();
    }
}
