/*
 * User action in time tracking: an id, the tracked item statuses, a service operation id, an
 * action name, a widget type code and a widget action.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class TrackTimeUserAction
    {
        public Guid ID { get; set; }

        public TrackTimeItemStatus[] Items { get; set; }

        public Guid ServiceOperation { get; set; }

        public string ActionName { get; set; }

        public int WidgetType { get; set; }

        public TrackTimeWidgetActionTypes WidgetAction { get; set; }
    }
}
