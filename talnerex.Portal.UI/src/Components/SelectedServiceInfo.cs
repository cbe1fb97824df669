using System;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// A service the user ticked in the catalog list, kept in the session (SessionHelper.SelectedServices)
    /// and handed to the page script by AjaxCatalog.
    /// </summary>
    [Serializable]
    public class SelectedServiceInfo
    {
        public Guid ServiceId { get; set; }

        public bool IsCombinedService { get; set; }

        public bool AllowIdenticalInstances { get; set; }

        public bool CreateMultipleBookings { get; set; }

        public string TargetType { get; set; }
    }
}
