using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.Contracts.Platform.DataSource;
using Valnonex.Contracts.Platform.General;
using Valnonex.Contracts.Platform.Dashboard;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Serive to return user Info by userId
    /// </summary>
    [ServiceContract(Namespace = "http://Valnonex.de")]
    [ServiceKnownType(typeof(DBNull))]
    [ServiceKnownType(typeof(Valnonex.Contracts.Platform.General.KeyValuePairWrapper))]
    [ServiceKnownType(typeof(JsonDataRow))]
    [ServiceKnownType(typeof(JsonDataSet))]
    [ServiceKnownType(typeof(JsonDataRow[]))]
    [ServiceKnownType(typeof(DashboardDefinitionInfo))]
    public interface IObjectService
    {
        /// <summary>
        /// Method for testing the objectServices ping requests
        /// </summary>
        /// <param name="requested"></param>
        /// <returns>requested</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Ping?requested={requested}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string Ping(string requested);

        /// <summary>
        /// Gets user info by Id
        /// </summary>
        /// <returns>Service user info</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetUserInfo", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ServiceUserInfo GetUserInfo();

        /// <summary>
        /// Gets user announcements (shortened announcements parameters - without html)
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <param name="start">Start</param>
        /// <param name="count">Count</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetAnnouncementsList?userId={userId}&start={start}&count={count}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataRow[] GetAnnouncementsList(string userId, int start, int count);

        /// <summary>
        /// Updates the single object by the type ID
        /// </summary>
        /// <param name="typeId">Type ID</param>
        /// <param name="dataset">DataSet to update the object</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateObjectByTypeId?typeId={typeId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateObjectByTypeId(Guid typeId, JsonDataSet dataset);

        /// <summary>
        /// Updates the single object by the type name
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <param name="dataset">DataSet to update the object</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UpdateObjectByTypeName?typeName={typeName}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateObjectByTypeName(string typeName, JsonDataSet dataset);

        /// <summary>
        /// Replaces old method GetObjectDataByClass - by typeId
        /// </summary>
        /// <param name="typeId">typeId</param>
        /// <param name="objectId">objectId</param>
        /// <param name="className">Class name</param>
        /// <param name="attributeName">attributeName</param>
        /// <param name="where"> where clause witohut where key word</param>
        /// <param name="columns">column list</param>
        /// <param name="start">start index</param>
        /// <param name="count">count of rows</param>
        /// <param name="orderBy">order by</param>
        /// <returns>JsonDataRow[]</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetRelatedObjectsByTypeIdAndObjectId?typeId={typeId}&objectId={objectId}&className={className}&attributeName={attributeName}&where={where}&columns={columns}&start={start}&count={count}&orderBy={orderBy}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataRow[] GetRelatedObjectsByTypeIdAndObjectId(Guid typeId,
                                                 Guid objectId,
                                                 string className,
                                                 string attributeName,
                                                 string where,
                                                 string columns,
                                                 int start,
                                                 int count,
                                                 string orderBy);


        /// <summary>
        /// Replaces old method GetObjectDataByClass - by typeName
        /// </summary>
        /// <param name="typeName">typeName</param>
        /// <param name="objectId">objectId</param>
        /// <param name="className">Class name</param>
        /// <param name="attributeName">attributeName</param>
        /// <param name="where"> where clause witohut where key word</param>
        /// <param name="columns">column list</param>
        /// <param name="start">start index</param>
        /// <param name="count">count of rows</param>
        /// <param name="orderBy">order by</param>
        /// <returns>JsonDataRow[]</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetRelatedObjectsByTypeNameAndObjectId?typeName={typeName}&objectId={objectId}&className={className}&attributeName={attributeName}&where={where}&columns={columns}&start={start}&count={count}&orderBy={orderBy}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataRow[] GetRelatedObjectsByTypeNameAndObjectId(string typeName,
                                                         Guid objectId,
                                                         string className,
                                                         string attributeName,
                                                         string where,
                                                         string columns,
                                                         int start,
                                                         int count,
                                                         string orderBy);

        /// <summary>
        /// Gets single object by type name and object id
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <param name="objectId">Object ID</param>
        /// <returns>JSON-data-set</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetObjectByTypeNameAndObjectId?typeName={typeName}&objectId={objectId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataSet GetObjectByTypeNameAndObjectId(string typeName, Guid objectId);

        /// <summary>
        /// Gets object by object id and type id
        /// </summary>
        /// <param name="typeId">Type Id</param>
        /// <param name="objectId">Object id</param>
        /// <returns>Dataset</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetObjectByTypeIdAndObjectId?typeId={typeId}&objectId={objectId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataSet GetObjectByTypeIdAndObjectId(Guid typeId, Guid objectId);

        /// <summary>
        /// Gets fragment list 
        /// </summary>
        /// <param name="dataDefinition"></param>
        /// <param name="where"></param>
        /// <param name="columns"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetFragmentList?dd={dataDefinition}&where={where}&columns={columns}&start={start}&count={count}&orderBy={orderBy}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataRow[] GetFragmentList(string dataDefinition, string where, string columns, int start, int count, string orderBy);

        /// <summary>
        /// Gets fragment base 
        /// </summary>
        /// <param name="dataDefinition"></param>
        /// <param name="where"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetFragmentBase?dd={dataDefinition}&where={where}&columns={columns}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JsonDataRow[] GetFragmentBase(string dataDefinition, string where, string columns);

        /// <summary>
        /// Delete object
        /// </summary>
        /// <param name="schemaTypeId">schema type id</param>
        /// <param name="objectId">object id</param>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "Delete?schemaTypeId={schemaTypeId}&objectId={objectId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Delete(Guid schemaTypeId, Guid objectId);

        /// <summary>
        /// Get existing dashboard defintions for specific category
        /// </summary>
        /// <param name="categoryId">DashboardCategoryId</param>
        /// <returns>List of dashboard definitions</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardDefinitions?categoryId={categoryId}", RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        [Obsolete("To be removed after removing call from mobile app")]
        DashboardDefinitionInfo[] GetDashboardDefinitions(Guid categoryId);

        /// <summary>
        /// Get dashboard data by dashboard definition Id
        /// </summary>
        /// <param name="dashboardDefinitionId">The dashboardDefinition Id</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardDataById?id={dashboardDefinitionId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Obsolete("To be removed after removing call from mobile app")]
        JsonDataRow[] GetDashboardDataById(Guid dashboardDefinitionId);
     
        /// <summary>
        /// Get dashboard data by dashboard definition technical name
        /// </summary>
        /// <param name="technicalName">The technicalName</param>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetDashboardDataByName?name={technicalName}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Obsolete("To be removed after removing call from mobile app")]
        JsonDataRow[] GetDashboardDataByName(string technicalName);

        /// <summary>
        /// Get attachments list
        /// </summary>
        /// <param name="typeId">Type ID of object</param>
        /// <param name="objectId">Object ID of object</param>
        /// <returns>attachments</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetObjectAttachments?typeId={typeId}&objectId={objectId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DatabaseAttachmentInfo[] GetObjectAttachments(Guid typeId, Guid objectId);
        
        /// <summary>
        /// Get attachments
        /// </summary>
        /// <param name="typeId">Type ID of object</param>
        /// <param name="objectId">Object ID of object</param>
        [OperationContract]
        [WebGet(RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AttachmentInfo[] GetAttachments(Guid typeId, Guid objectId);


        /// <summary>
        /// Get a single attachment
        /// </summary>
        /// <param name="typeId">Type ID of object</param>
        /// <param name="objectId">Object ID of object</param>
        /// <param name="fileId">File ID of attachment</param>
        /// <returns>attachment</returns>
        [OperationContract]
        [WebGet(RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream GetAttachment(Guid typeId, Guid objectId, Guid fileId);

        /// <summary>
        /// Add an attachment by creating a new one
        /// </summary>
        /// <param name="typeId">Type ID</param>
        /// <param name="objectId">Object ID</param>
        /// <param name="fileName">File name of new attachment</param>
        /// <param name="fileStream">Input stream of attachment</param>
        /// <param name="comment">comment</param>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AddAttachment?typeId={typeId}&objectId={objectId}&fileName={fileName}&comment={comment}")]
        void AddAttachment(Guid typeId, Guid objectId, string fileName, Stream fileStream, string comment);

        /// <summary>
        /// Remove an attachment.
        /// </summary>
        /// <param name="typeId">Type ID</param>
        /// <param name="objectId">Object ID</param>
        /// <param name="fileId">Attachment ID</param>
        [OperationContract]
        [WebGet(RequestFormat = WebMessageFormat.Json)]
        void RemoveAttachment(Guid typeId, Guid objectId, Guid fileId);
        /// <summary>
        /// Get journal entry assigned to object by Id
        /// </summary>
        /// <param name="objectId">Object Id</param>
        /// <param name="start">StartPos</param>
        /// <param name="count">Rows count</param>
        /// <returns>Journal entry info </returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetJournalList?objectId={objectId}&start={start}&count={count}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JournalEntryInfo[] GetJournalList(Guid objectId, int start, int count);

        /// <summary>
        /// Method for add new journal entry
        /// </summary>
        /// <param name="entryInfo">Entry info</param>
        /// <returns>entry Id</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid AddJournalEntry(AddJournalEntryInfo entryInfo);

        /// <summary>
        /// Updates a journal entry
        /// </summary>
        /// <param name="updateInfo">Update info</param>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateJournalEntry(UpdateJournalEntryInfo updateInfo);
    }
}
