using System;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Components.Controls.Quickstart;

namespace talnerex.SPS.BizLayer.Common.Tabulators
{
    /// <summary>
    /// A tabulator (navigation tab, quick start item or search page) as the navigation shows it: what it lists
    /// (class, types, filters), where it leads (url, referenced object) and how it is shown.
    /// </summary>
    [Serializable]
    public class TabulatorInfo : IComparable
    {
        public TabulatorInfo()
        {
        }

        public TabulatorInfo(Guid objectID, Guid typeID, Guid objectClassID)
        {
            ObjectID = objectID;
            TypeID = typeID;
            ObjectClassID = objectClassID;
        }

        /// <summary>Id of the tabulator object.</summary>
        public Guid ObjectID { get; set; }

        public Guid TabulatorID => ObjectID;

        public Guid TypeID { get; set; }

        public Guid ParentID { get; set; }

        /// <summary>Class of the objects the tabulator lists.</summary>
        public Guid ObjectClassID { get; set; }

        /// <summary>Types the tabulator lists or creates; empty for all types of the class.</summary>
        public List<Guid> AllowedTypes { get; set; } = new List<Guid>();

        public bool FilterByTypes { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ShortDescription { get; set; }

        public string Icon { get; set; }

        public int Sort { get; set; }

        public QuickStartItemType ItemType { get; set; }

        public string Url { get; set; }

        public string UrlParameter { get; set; }

        public Guid ReferencedObjectId { get; set; }

        public Guid ReferencedObjectTypeId { get; set; }

        public bool ShowInContainer { get; set; }

        public bool ShowBackground { get; set; }

        public bool ShowLogo { get; set; }

        public bool HideInNavigation { get; set; }

        public bool DisableActions { get; set; }

        public bool UseArchivedData { get; set; }

        /// <summary>Quick filter expressions (high, medium, low) and their descriptions.</summary>
        public string FilterHigh { get; set; }

        public string FilterMedium { get; set; }

        public string FilterLow { get; set; }

        public string FilterHighDescription { get; set; }

        public string FilterMediumDescription { get; set; }

        public string FilterLowDescription { get; set; }

        /// <summary>Html shown by a static content tab (empty for other tabs).</summary>
        public string StaticContent { get; set; }

        public Guid WorkspaceID { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>Grid layout used for the list; Guid.Empty for the class default.</summary>
        public Guid GridLayout { get; set; }

        public string WhereClause { get; set; }

        public string StructureWhereClause { get; set; }

        public Guid DefaultStructureID { get; set; }

        /// <summary>True when the list is loaded on opening, without a search.</summary>
        public bool InitialLoad { get; set; }

        public bool DisableDelete { get; set; }

        public Guid DefaultObjectTypeID { get; set; }

        public string AdditionalNewObjectParameters { get; set; }

        /// <summary>Tabulators sort by their Sort value.</summary>
        public int CompareTo(object obj)
        {
            return Sort.CompareTo(((TabulatorInfo)obj).Sort);
        }
    }
}
