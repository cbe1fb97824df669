using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("talnerex.SPS.DataLayer.Tests")]
[assembly: InternalsVisibleTo("talnerex.SPS.WebUI.Components.Controls.Tests")]
[assembly: InternalsVisibleTo("talnerex.Portal.WebUI.Tests")]
