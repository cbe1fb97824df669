// Stand-in for Infragistics.WebUI.Misc (Infragistics NetAdvantage for ASP.NET), which no registry serves.
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.Misc
{
	/// <summary>A panel; the stand-in refreshes it with the whole page.</summary>
	public class WebAsyncRefreshPanel : Panel
	{
	}
}

// Namespaces that callers import but take no type from: each holds one internal marker so the
// using directive resolves.
namespace Infragistics.WebUI.UltraWebTree
{
	internal static class NamespaceMarker
	{
	}
}

namespace Infragistics.WebUI.UltraWebGrid.ExcelExport
{
	internal static class NamespaceMarker
	{
	}
}
