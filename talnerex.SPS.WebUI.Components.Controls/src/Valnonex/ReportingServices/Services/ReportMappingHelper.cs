using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;
using talnerex.SPS.Config;
using Valnonex.ReportingServices.Services.MappingSchema;

namespace Valnonex.ReportingServices.Services.MappingSchema
{
    /// <summary>
    /// The report mappings: for each report on the report server (its folder below the root folder, with '\'
    /// between folders, and its name) the title, descriptions and icon the web UI shows.
    /// </summary>
    [Serializable]
    [XmlRoot("Reports")]
    public class Reports
    {
        [XmlElement("Report")]
        public List<Report> Items { get; set; } = new List<Report>();

        /// <summary>The mapping of the report in the folder, or null.</summary>
        public Report FindByAssembly(string folder, string reportName)
        {
            return Items.FirstOrDefault(r => string.Equals(r.Assembly ?? string.Empty, folder ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                                             && string.Equals(r.ReportName, reportName, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable]
    public class Report
    {
        /// <summary>Folder of the report below the root folder ('\' separated).</summary>
        [XmlAttribute]
        public string Assembly { get; set; }

        /// <summary>Name of the report on the report server.</summary>
        [XmlAttribute]
        public string ReportName { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }
    }
}

namespace Valnonex.ReportingServices.Services
{
    public static class ReportMappingHelper
    {
        /// <summary>
        /// Reads the mappings file of the web application (setting "talnerex.SPS.ReportingServices-mappingFile",
        /// else ~/App_Data/ReportMappings.xml); no file: no mappings.
        /// </summary>
        public static Reports LoadMappingsForWeb()
        {
            string path = Provider.Settings.GetString("talnerex.SPS.ReportingServices-mappingFile", null)
                          ?? HostingEnvironment.MapPath("~/App_Data/ReportMappings.xml");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new Reports();
            using (FileStream stream = File.OpenRead(path))
                return (Reports)new XmlSerializer(typeof(Reports)).Deserialize(stream);
        }
    }
}
