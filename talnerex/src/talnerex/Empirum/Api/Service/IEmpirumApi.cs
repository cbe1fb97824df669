namespace talnerex.Empirum.Api.Service
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Identity is the string SoftwareID, not PackageName or Version. Category is a plain int with
    /// no shown range. DisplayText is the text used in the activity log when a job runs.
    /// </summary>
    public interface ISoftwarePackage
    {
        //
        // Zusammenfassung:
        //     Gets or sets a value that uniquely identifies the software package.

        string SoftwareID { get; set; }
        //
        // Zusammenfassung:
        //     Gets or sets the name of the software.
        string SoftwareName { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the category of the package.
        int Category { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the version of the package.
        string Version { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the name of the package.
        string PackageName { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets description about the package.
        string Description { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the displayText shown in the activity log for running a job
        string DisplayText { get; set; }

        //
        // Zusammenfassung:
        //     True if the software can be uninstalled from the client system, false otherwhise
        bool AllowUninstallation { get; set; }
    }

    /// <summary>
    /// A class refers to packages by their SoftwareID strings through SoftwareIDList, so an ID held
    /// in that list is meant to match a SoftwareID of an ISoftwarePackage; no shown code checks
    /// this.
    /// </summary>
    public interface ISoftwareClass
    {
        //
        // Zusammenfassung:
        //     Gets or sets a value that uniquely identifies a class.
        string ClassID { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the name of the class.
        string ClassName { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets a description about the class.
        string Description { get; set; }

        //
        // Zusammenfassung:
        //     Gets or sets the list of software IDs belonging to the class.
        string[] SoftwareIDList { get; set; }
    }

}
