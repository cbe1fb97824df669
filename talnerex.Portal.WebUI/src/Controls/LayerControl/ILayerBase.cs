/*
 * Describes a layer by its column list, the DataTable it produces and its LayerBase properties.
 */
using System.Collections.Generic;
using System.Data;

namespace talnerex.Portal.WebUI.Controls.LayerControl
{
    public interface ILayerBase
    {
        List<LayerField> Columns { get; set; }
        DataTable GetTable();
        LayerBase Properties { get; }
    }
}
