using System.Configuration;
using System.Xml;

namespace talnerex.SPS.Config
{
    /// <summary>
    /// Configuration handler
    /// responsible for loading the configuration contained in
    /// a special section of the application configuration file
    /// </summary>
    public class ApplicationConfigSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            // A null section reaches the constructor's null check. A node that is not an element
            // fails the cast.
            return new ApplicationConfigData((XmlElement)section);
        }
    }
}
