using System;

namespace talnerex.Portal.WebUI.Wizards.AddDependency
{
    /// <summary>
    /// What the "add dependency" wizard collects on its pages: the dependent and the backup
    /// configuration item, the dependency type and the availabilities.
    /// </summary>
    [Serializable]
    public class DependencyInfo
    {
        public Guid ObjectSessionID { get; set; }

        public DependentObjectType ObjectType { get; set; }

        public string ObjectTitle { get; set; }

        public string ObjectClassName { get; set; }

        public string DependentObjectName { get; set; }

        public Guid DependentFragementID { get; set; }

        public Guid DependentCommonID { get; set; }

        public string BackupObjectName { get; set; }

        public Guid BackupFragmentID { get; set; }

        public Guid BackupCommonID { get; set; }

        public int DependencyType { get; set; }

        public string DependencyTypeTitle { get; set; }

        public decimal DependencyAgreed { get; set; }

        public decimal DependencyActual { get; set; }

        public string DependencyCurrent { get; set; }

        public int Availability { get; set; }

        public int PartialAvailability { get; set; }
    }
}
