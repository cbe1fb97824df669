using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("talnerex.SPS.DataLayer.Tests")]
