/*
 * One step of a progress display, with a title, optional date, status, icon and active or failed
 * flags. Steps nests child steps into a tree.
 */
using System;

namespace Valnonex.Contracts.Common
{
    public class ProgressStep
    {
        public string Title { get; set; }
        public DateTime? Date { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Icon { get; set; }
        public bool Active { get; set; }
        public bool Failed { get; set; }
        public ProgressStep[] Steps { get; set; }
    }
}
