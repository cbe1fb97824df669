/*
 * Turns a link's ';'-separated id list into a stored search result. Load parses the ids and drops
 * repeats, then stores the list in the cache under a new session id. It returns the first object,
 * the count and that session id, so the property dialog can open the first object and step through
 * the others.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.SessionManager;

namespace talnerex.SPS.BizLayer.LinkedObject
{
    /// <summary>
    /// A link list: the listed objects are stored as search criteria ("SearchCriteria", 120 minutes, as
    /// the search page stores its results) so the property dialog can step from the first to the next.
    /// </summary>
    public class LinkageListLinkedObject : LinkedObject
    {
        private readonly LinkedObjectItem _item;

        public LinkageListLinkedObject(LinkedObjectItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            _item = item;
        }

        public override RelatedObjectHolderResult Load()
        {
            var objects = new List<ObjectItem>();
            // A null ObjLinks becomes one empty part; blank parts and parts that are not Guids
            // parse to Guid.Empty and are skipped.
            foreach (string link in (_item.ObjLinks ?? string.Empty).Split(';'))
            {
                Guid objectId = ConvertHelper.ParseGuid(link.Trim(), Guid.Empty);
                // Only the first occurrence of an id is kept, so "A;B;A;" gives two objects in the
                // order A, B, and Count and the first object follow that order.
                if (objectId != Guid.Empty && !objects.Exists(o => o.ObjectId == objectId))
                    objects.Add(new ObjectItem(_item.ObjectTypeId, objectId, null));
            }
            // With no valid id there is no first object to open, so Load throws instead of
            // returning an empty result.
            if (objects.Count == 0)
                throw new ArgumentException("ObjLinks holds no object id.", "ObjLinks");

            Guid sessionId = Guid.NewGuid();
            // A new id on every call means two loads of the same links never share or overwrite
            // one stored list.
            CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.SetValue("SearchCriteria", sessionId, new ASQLItem(objects), 120);

            // SearchTab stays empty, so the caller opens the property dialog of RelatedResult
            // instead of a search tab.
            return new RelatedObjectHolderResult
            {
                SearchTab = Guid.Empty,
                RelatedResult = new RelatedResult
                {
                    ObjectId = objects[0].ObjectId,
                    TypeId = objects[0].TypeId,
                    Count = objects.Count,
                    SessionId = sessionId,
                    State = objects[0].State
                }
            };
        }
    }
}
