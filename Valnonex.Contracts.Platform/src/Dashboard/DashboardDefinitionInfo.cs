/*
 * Defines one dashboard widget: its names, template, data source, options and binding result, on
 * top of the ID, layout and selection state inherited from DashboardLayoutItem. CategoryId,
 * ShowLegend and SeriesLabelsOrientation are marked IgnoreDataMember, so data contract
 * serialization of this type drops them.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class DashboardDefinitionInfo : DashboardLayoutItem
    {
        [DataMember]
        public string TechnicalName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public Guid TemplateId { get; set; }
        [DataMember]
        public bool Is3D { get; set; }
        [IgnoreDataMember]
        public Guid? CategoryId { get; set; }
        [IgnoreDataMember]
        public bool ShowLegend { get; set; }
        [IgnoreDataMember]
        public TextOrientation SeriesLabelsOrientation { get; set; }
        [DataMember]
        public DataSource.GenericDataSource Source { get; set; }
        [DataMember]
        public string Options { get; set; }

        [DataMember]
        public string BindingResult { get; set; }

        /// <summary>
        /// Unspecified is -1, so a default-initialized value of 0 means VerticalLeftFacing, not
        /// Unspecified.
        /// </summary>
        public enum TextOrientation
        {
            Unspecified = -1,
            VerticalLeftFacing = 0,
            VerticalRightFacing = 1,
            Horizontal = 2
        }
    }
}
