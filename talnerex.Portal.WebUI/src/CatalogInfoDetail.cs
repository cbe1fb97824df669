/*
 * Serializable holder for a catalog selection: selected objects keyed by Guid, a hashtable of
 * service rows, a custom-price flag, two Guid-keyed fragment dictionaries and a session Guid.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.WebUI.Components.Controls;

namespace talnerex.Portal.WebUI
{
    [Serializable]
    public class CatalogInfoDetail
    {
        private Dictionary<Guid, SelectedObjectInfo> _services = null;
        public Dictionary<Guid, SelectedObjectInfo> Services
        {
            // Creates the dictionary on first read, so callers get an empty dictionary rather than
            // null, even after null is assigned through the setter.
            get
            {
                if (_services == null)
                    _services = new Dictionary<Guid, SelectedObjectInfo>();
                return _services;
            }
            set { _services = value; }
        }

        public System.Collections.Hashtable ServiceRows { get; set; }

        public bool DefineCustomPrice { get; set; }
        public Dictionary<Guid, FragmentInfo>  ContextObjects { get; set; }
        public Dictionary<Guid, FragmentInfo> SelectedObjects { get; set; }
        public Guid SessionIdGuid { get; set; }
    }
}
