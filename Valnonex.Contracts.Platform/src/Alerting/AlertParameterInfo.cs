using System.Xml.Serialization;

namespace Valnonex.Contracts.Platform.Alerting
{
    /// <summary>
    /// Alert template parameter. It is set through constructors only, so it is immutable after
    /// creation.
    /// </summary>
    public class AlertParameterInfo
    {
        public AlertParameterInfo(string name, string value, bool isCustom = false)
        {
            Name = name;
            Value = value;
            IsCustom = isCustom;
        }

        /// <summary>
        /// With this constructor IsCustom is false and Value stays null.
        /// </summary>
        public AlertParameterInfo(string name, LocalizedText[] localizedValues)
        {
            Name = name;
            LocalizedValues = localizedValues;
        }

        /// <summary>
        /// Gets a flag indicating whether the parameter is custom or a default parameter
        /// </summary>
        public bool IsCustom { get; private set; }

        /// <summary>
        /// Gets the name of the parameter
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value of the parameter, this is not used if LocalizedValues are specified
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// An array of LocalizedText object used to define the parameter value in various localizations
        /// </summary>
        public LocalizedText[] LocalizedValues { get; private set; }
    }
}
