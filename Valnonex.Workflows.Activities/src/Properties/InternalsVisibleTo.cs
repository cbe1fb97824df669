using System.Runtime.CompilerServices;

// The localization manager is internal; the part's tests reach it directly.
[assembly: InternalsVisibleTo("Valnonex.Workflows.Activities.Tests")]
