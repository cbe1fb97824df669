/*
 * Flattens a DashboardDefinitionInfo into a standalone data contract with explicit member names.
 * Unlike the source type, it marks CategoryId, ShowLegend and SeriesLabelsOrientation as
 * DataMembers, so those three values survive serialization here. TextOrientation is reached
 * through the using static import.
 */
using System;
using System.Runtime.Serialization;
using static Valnonex.Contracts.Platform.Dashboard.DashboardDefinitionInfo;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardWidgetFullDefinitionInfo 
    {
        /// <summary>
        /// Copies fields by plain assignment, so Source and Layout refer to the same objects as the
        /// definition's and a change to either shows through both. A null definition throws
        /// NullReferenceException at the first read. A property added to DashboardDefinitionInfo
        /// must be copied here by hand, or this type will not carry it.
        /// </summary>
        public DashboardWidgetFullDefinitionInfo(DashboardDefinitionInfo definition)
        {
            this.ID = definition.ID;
            this.TechnicalName = definition.TechnicalName;
            this.Name = definition.Name;
            this.Description = definition.Description;
            this.Source = definition.Source;
            this.Selected = definition.Selected;
            this.TemplateId = definition.TemplateId;
            this.Is3D = definition.Is3D;
            this.Layout = definition.Layout;
            this.CategoryId = definition.CategoryId;
            this.ShowLegend = definition.ShowLegend;
            this.SeriesLabelsOrientation = definition.SeriesLabelsOrientation;
            this.Options = definition.Options;
            this.BindingResult = definition.BindingResult;
        }
        [DataMember(Name = "ID")]
        public Guid ID { get; set; }

        [DataMember(Name = "TechnicalName")]
        public string TechnicalName { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Source")]
        public DataSource.GenericDataSource Source { get; set; }

        [DataMember(Name = "Selected")]
        public bool Selected { get; set; }

        [DataMember(Name = "TemplateId")]
        public Guid TemplateId { get; set; }

        [DataMember(Name = "Is3D")]
        public bool Is3D { get; set; }

        [DataMember(Name = "Layout")]
        public DashboardLayoutDefinitionInfo Layout { get; set; }

        [DataMember(Name = "CategoryId")]
        public Guid? CategoryId { get; set; }

        [DataMember(Name = "ShowLegend")]
        public bool ShowLegend { get; set; }

        [DataMember(Name = "SeriesLabelsOrientation")]
        public TextOrientation SeriesLabelsOrientation { get; set; }

        [DataMember(Name = "Options")]
        public string Options { get; set; }

        [DataMember(Name = "BindingResult")]
        public string BindingResult { get; set; }
    }
}
