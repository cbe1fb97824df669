/*
 * A WCF contract that serves schema metadata over HTTP GET. It covers name-prefix listings and
 * single lookups by id or name of configuration items and data definitions, and validation of asql
 * column and condition text against a base entry. It also returns the schema version date, the
 * product version, the mandatory data definition names and the ids belonging to a data definition.
 * Eleven operations answer in bare XML and the last three in JSON.
 */
using Valnonex.Contracts.Platform.Schema.DataContracts;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.Platform.Schema.ServiceContracts
{
	[ServiceContract(Namespace = "http://valnonex.com/Services/DataServices/v1")]
    public interface ISchemaMetaData
    {
		#region ConfigurationItem

		/// <summary>
		/// WCF binds each query variable to the parameter of the same name, and a missing one
		/// arrives as null or default. The Options text must be convertible to
		/// ConfigurationItemRequestOptions by WCF's query string converter. For example,
		/// ConfigurationItems?NameStartsWith=Ser binds nameStartsWith to "Ser".
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "ConfigurationItems?NameStartsWith={nameStartsWith}&Options={options}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaEntryDescriptor[] GetConfigurationItems(string nameStartsWith, ConfigurationItemRequestOptions options);

        /// <summary>
        /// Has the same shape as the configuration item listing, with the same descriptor result
        /// type, but takes its own options type.
        /// </summary>
        [OperationContract]
		[WebGet(UriTemplate = "DataDefinitions?NameStartsWith={nameStartsWith}&Options={options}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        SchemaEntryDescriptor[] GetDataDefinitions(string nameStartsWith, DataDefinitionRequestOptions options);
		

		/// <summary>
		/// The id is a raw path segment and is not parsed here. A request like
		/// ConfigurationItem/abc routes here, while ConfigurationItem?name=abc routes to the name
		/// lookup below.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "ConfigurationItem/{id}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaConfigurationItem GetConfigurationItemById(string id);

		[OperationContract]
		[WebGet(UriTemplate = "ConfigurationItem?name={name}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaConfigurationItem GetConfigurationItemByName(string name);

		/// <summary>
		/// The Full variants use their own route prefix and return the larger
		/// SchemaFullConfigurationItem type.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "FullConfigurationItem/{id}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaFullConfigurationItem GetFullConfigurationItemById(string id);

		[OperationContract]
		[WebGet(UriTemplate = "FullConfigurationItem?name={name}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaFullConfigurationItem GetFullConfigurationItemByName(string name);

		#endregion

		#region DataDefinition

		[OperationContract]
		[WebGet(UriTemplate = "DataDefinition/{id}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaDataDefinition GetDataDefinitionById(string id);

		[OperationContract]
		[WebGet(UriTemplate = "DataDefinition?name={name}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaDataDefinition GetDataDefinitionByName(string name);

		#endregion

		#region asql validation

		/// <summary>
		/// The asql text travels in the query string, so callers must URL-encode it; an unescaped
		/// &amp; would start another query parameter.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "ValidateColumn?baseEntryId={baseEntryId}&asql={asql}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaValidationResult ValidateColumn(string baseEntryId, string asql);

		[OperationContract]
		[WebGet(UriTemplate = "ValidateCondition?baseEntryId={baseEntryId}&asql={asql}",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		SchemaValidationResult ValidateCondition(string baseEntryId, string asql);

		#endregion

		[OperationContract]
		[WebGet(UriTemplate = "SchemaVersionDate",
			RequestFormat = WebMessageFormat.Xml,
			 ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		DateTime GetSchemaVersionDate();

		/// <summary>
		/// Returns Product version in the form of json string response
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "ProductVersion",
					ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
		string GetProductVersion();


		/// <summary>
		/// Returns an array of data definitions names in the form of json string response.it must be included in all cistructure searches
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "CIMandatoryDataDefinitions",
					ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
		string[] GetCIMandatoryDataDefinitions();




        /// <summary>
        /// The data definition is a path segment here, unlike the name-based lookups. With a bare
        /// body style, the Guid array is sent as a plain JSON array.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "CIsOfDataDefinition/{dataDefinition}",
			        ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        Guid[] GetCIsOfDataDefinition(string dataDefinition);


    }
}
