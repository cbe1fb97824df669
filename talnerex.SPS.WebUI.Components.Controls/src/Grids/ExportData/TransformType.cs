/*
 * Export output formats; Unknown is the default value, zero.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Grids.ExportData
{
    public enum TransformType
    {
        Unknown,
        PlainXml,
        Excel,
        Csv
    }
}
