using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace talnerex.SPS.WebUI.Components.Controls
{
    /// <summary>
    /// Selected objects of a grid or browse dialog: object id (Guid) to its SelectedObjectInfo.
    /// </summary>
    [Serializable]
    public class GuidToSelectedObjectInfoHashtable : Hashtable
    {
        public SelectedObjectInfo this[Guid objectID]
        {
            get { return (SelectedObjectInfo)base[objectID]; }
            set { base[objectID] = value; }
        }

        public void Add(Guid objectID, SelectedObjectInfo info)
        {
            base.Add(objectID, info);
        }

        public bool Contains(Guid objectID)
        {
            return base.Contains(objectID);
        }

        public void Remove(Guid objectID)
        {
            base.Remove(objectID);
        }

        /// <summary>The selected objects as text (for the view state or the session).</summary>
        public string SerializeToString()
        {
            return JsonConvert.SerializeObject(Values.Cast<SelectedObjectInfo>().ToList());
        }

        /// <summary>Replaces the selection by the objects of a SerializeToString text; null or empty text clears it.</summary>
        public void DeserializeFromString(string text)
        {
            Clear();
            if (string.IsNullOrEmpty(text))
                return;
            foreach (SelectedObjectInfo info in JsonConvert.DeserializeObject<List<SelectedObjectInfo>>(text))
                this[info.ObjectID] = info;
        }
    }
}
