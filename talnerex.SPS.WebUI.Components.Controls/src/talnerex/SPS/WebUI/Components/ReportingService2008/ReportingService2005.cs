/*
 * SOAP client for one call of the report server's catalog service, plus the types its answer is
 * read into. The method and every type carry ServiceNamespace, so XmlSerializer matches the
 * server's elements; ListChildren sends the folder path and flag through Invoke, and the out
 * header refills ServerInfoHeaderValue after each call.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace talnerex.SPS.WebUI.Components.ReportingService2008
{
    /// <summary>
    /// SOAP client of the report server's catalog service (ReportService2005.asmx); the caller sets Url.
    /// Only the calls the web UI makes.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = ReportingService2005.ServiceNamespace)]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Changing this one value breaks matching for the binding, the method and all the XML
        /// types at once.
        /// </summary>
        public const string ServiceNamespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        /// <summary>The server's version information, sent back with every answer.</summary>
        public ServerInfoHeader ServerInfoHeaderValue;

        /// <summary>The items in the folder (with recursive, also in its subfolders).</summary>
        [SoapDocumentMethod(ServiceNamespace + "/ListChildren", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [SoapHeader("ServerInfoHeaderValue", Direction = SoapHeaderDirection.Out)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive)
        {
            // Parameters go in declaration order under their names Item and Recursive; a SOAP
            // fault comes back as a SoapException thrown here.
            object[] results = Invoke("ListChildren", new object[] { Item, Recursive });
            return (CatalogItem[])results[0];
        }
    }

    [Serializable]
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public class CatalogItem
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string VirtualPath { get; set; }

        public ItemTypeEnum Type { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// XmlSerializer sets SizeSpecified only when the answer holds a Size element, so Size 0
        /// with SizeSpecified false means no size was sent.
        /// </summary>
        [XmlIgnore]
        public bool SizeSpecified { get; set; }

        public string Description { get; set; }

        public bool Hidden { get; set; }

        /// <summary>
        /// Same pattern for Hidden: false with HiddenSpecified false means the flag was absent.
        /// </summary>
        [XmlIgnore]
        public bool HiddenSpecified { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        public string MimeType { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    [XmlRoot(Namespace = ReportingService2005.ServiceNamespace, IsNullable = false)]
    public class ServerInfoHeader : SoapHeader
    {
        public string ReportServerVersionNumber { get; set; }

        public string ReportServerEdition { get; set; }

        public string ReportServerVersion { get; set; }

        public DateTime ReportServerDateTime { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public enum ItemTypeEnum
    {
        /// <summary>
        /// Values are matched by name; an item type name not listed here makes deserialization
        /// throw InvalidOperationException. Unknown, the first, is also the default.
        /// </summary>
        Unknown,
        Folder,
        Report,
        Resource,
        LinkedReport,
        DataSource,
        Model
    }
}
