/*
 * Quick start entry kinds; report folders use Container, reports Report.
 */
namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    public enum QuickStartItemType
    {
        Container,
        SearchPage,
        NewObjectDialog,
        Wizard,
        Report,
        ExternalLink
    }
}
