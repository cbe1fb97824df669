using System;
using System.Collections.Generic;

namespace talnerex.SPS.BizLayer.ObjectDetails
{
    /// <summary>
    /// Rows of the details summary: caption and value as HTML, in the order they were added.
    /// </summary>
    public class ObjectDetailsPrimitiveCollection : List<KeyValuePair<string, string>>
    {
        public void Add(string caption, string value)
        {
            Add(caption, value, true, true);
        }

        public void Add(string caption, string value, bool encodeCaption, bool encodeValue)
        {
            Add(new KeyValuePair<string, string>(
                encodeCaption ? ((ObjectDetailsPrimitive)caption).Text : caption,
                encodeValue ? ((ObjectDetailsPrimitive)value).Text : value));
        }
    }

    /// <summary>
    /// Counts of related objects by their caption, in the order they were added.
    /// </summary>
    public class RelatedObjectsCountCollection : List<KeyValuePair<string, int>>
    {
        public void Add(string caption, int count)
        {
            Add(new KeyValuePair<string, int>(caption, count));
        }
    }

    /// <summary>
    /// What the details view of one object shows.
    /// </summary>
    public class ObjectDetailsResult
    {
        public ObjectDetailsResult()
        {
            ObjectName = new ObjectDetailsPrimitive();
            OrgUnit = new ObjectDetailsPrimitive();
            Location = new ObjectDetailsPrimitive();
            CostCenter = new ObjectDetailsPrimitive();
            Summary = new ObjectDetailsPrimitiveCollection();
            RelatedObjects = new RelatedObjectsCountCollection();
        }

        public ObjectDetailsPrimitive ObjectName { get; set; }

        public ObjectDetailsPrimitive OrgUnit { get; set; }

        public ObjectDetailsPrimitive Location { get; set; }

        public ObjectDetailsPrimitive CostCenter { get; set; }

        public ObjectDetailsPrimitiveCollection Summary { get; private set; }

        public RelatedObjectsCountCollection RelatedObjects { get; private set; }
    }

    /// <summary>
    /// One object behind a related-objects count.
    /// </summary>
    public class RelatedObject
    {
        public Guid TypeId { get; set; }

        public Guid ObjectId { get; set; }

        public int State { get; set; }
    }

    /// <summary>
    /// A relation listed in the details view: its caption resource id, the class of the related
    /// objects and the ASQL condition that selects them.
    /// </summary>
    public class ObjectRelationDescriptor
    {
        public ObjectRelationDescriptor(string name, string className, string where)
        {
            Name = name;
            ClassName = className;
            Where = where;
        }

        public string Name { get; private set; }

        public string ClassName { get; private set; }

        public string Where { get; private set; }
    }
}
