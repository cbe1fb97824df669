using System.Runtime.CompilerServices;

// The escalation calculator and data helpers are internal; the part's tests reach them directly.
[assembly: InternalsVisibleTo("talnerex.ServiceManager.BizLogic.Tests")]
