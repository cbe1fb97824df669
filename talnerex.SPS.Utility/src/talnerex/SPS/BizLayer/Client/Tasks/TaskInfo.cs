using System;

namespace talnerex.SPS.BizLayer.Client.Tasks
{
    /// <summary>
    /// A task the user can run on the data of a page: it opens its url with the page's data context.
    /// </summary>
    [Serializable]
    public class TaskInfo
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>The page that carries the task out.</summary>
        public string Url { get; set; }

        /// <summary>The task asks the user before it runs.</summary>
        public bool ConfirmationRequired { get; set; }

        public string ConfirmationText { get; set; }
    }
}
