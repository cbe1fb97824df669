using System;

namespace talnerex.SPS.BizLayer.LinkedObject
{
    /// <summary>
    /// Objects that a link points at (given by type and a list of object ids); Load resolves them into
    /// where to open them: a search tab, or the property dialog of the first object with the others
    /// reachable through the stored result (SessionId).
    /// </summary>
    public abstract class LinkedObject
    {
        public abstract RelatedObjectHolderResult Load();
    }

    /// <summary>
    /// The linked objects of one type: ObjLinks is a ';'-separated list of object ids.
    /// </summary>
    public class LinkedObjectItem
    {
        public LinkedObjectItem(Guid objectTypeId, string objLinks)
        {
            ObjectTypeId = objectTypeId;
            ObjLinks = objLinks;
        }

        public Guid ObjectTypeId { get; private set; }

        public string ObjLinks { get; private set; }
    }

    /// <summary>
    /// Where the linked objects open: SearchTab (with ASQLExpression or the stored result) or, when
    /// SearchTab is empty, the property dialog of RelatedResult.
    /// </summary>
    public class RelatedObjectHolderResult
    {
        public Guid SearchTab { get; set; }

        public string ASQLExpression { get; set; }

        public RelatedResult RelatedResult { get; set; }
    }

    /// <summary>
    /// The first linked object, how many there are, and the id under which the whole list is stored
    /// as search criteria (ASQLSessionID).
    /// </summary>
    public class RelatedResult
    {
        public Guid ObjectId { get; set; }

        public Guid TypeId { get; set; }

        public int Count { get; set; }

        public Guid SessionId { get; set; }

        public int? State { get; set; }
    }
}
