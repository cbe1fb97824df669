/*
 * Exposes one schema attribute read-only. Every property reads through the ObjectAttribute held by
 * the base class, so each value reflects that object at the time it is read. Relation-based
 * members first check ImplementedRelation and fall back to NoRelation, null or Guid.Empty when it
 * is absent. The pickup members also require the other side of the relation to be a
 * PickupValueClass, and then ask PickupBroker for that class's data by its name.
 */
using System;
using System.Data;


using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer
{
	public class SPSReaderAttribute : SPSReaderBase
	{
        /// <summary>
        /// Internal, so instances come only from schema code; the given ObjectAttribute becomes the
        /// InternalObject that SchemaObjectAttribute casts back.
        /// </summary>
        internal SPSReaderAttribute(ObjectAttribute objectAttribute)
            : base(objectAttribute)
		{
        }

        /// <summary>
        /// Casts the base class's stored object back to ObjectAttribute; this holds because the
        /// only constructor takes an ObjectAttribute.
        /// </summary>
        public ObjectAttribute SchemaObjectAttribute
        {
            get
            {
                return (ObjectAttribute)InternalObject;
            }
        }

		/// <summary>
		/// ID of the class that owns this attribute, taken from BelongsToSchemaObjectClass;
		/// BelongsToClass gives its Name the same way.
		/// </summary>
		public Guid BelongsToClassID
		{
			get 
			{ 
				return SchemaObjectAttribute.BelongsToSchemaObjectClass.ID; 
			}
		}

		public string BelongsToClass
		{
			get 
			{ 
                return SchemaObjectAttribute.BelongsToSchemaObjectClass.Name;
			}
		}

        public AttributeAllowNull AllowNull
        {
            get
            {
                return SchemaObjectAttribute.AllowNull;
            }
        }

        public AttributeType AttributeValueType
        {
            get
            {
                return SchemaObjectAttribute.AttributeValueType;
            }
        }

        public int AttributeLength
        {
            get
            {
                return SchemaObjectAttribute.AttributeLength;
            }
        }

        public int Scale
        {
            get
            {
                return SchemaObjectAttribute.Scale;
            }
        }

        public int Precision
        {
            get
            {
                return SchemaObjectAttribute.Precision;
            }
        }

        public AttributeProxyRole UseForProxy
        {
            get
            {
                return SchemaObjectAttribute.UseForProxy;
            }
        }

        public AttributeIndexType HasIndex
        {
            get
            {
                return SchemaObjectAttribute.HasIndex;
            }
        }

        public object DefaultValue
        {
            get
            {
                return SchemaObjectAttribute.DefaultValue;
            }
        }

        public AttributeRelationRole RelationRole
        {
            get
            {
                return SchemaObjectAttribute.RoleInRelation;
            }
        }

        /// <summary>
        /// Without an implemented relation the attribute reports NoRelation instead of failing.
        /// </summary>
        public ObjectRelationType RelationClass
        {
            get
            {
                if (SchemaObjectAttribute.ImplementedRelation != null)
                {
                    return SchemaObjectAttribute.ImplementedRelation.RelationClass;
                }
                return ObjectRelationType.NoRelation;
            }
        }

		public bool IsUsedInTypeAttribute
		{
			get
			{
				return SchemaObjectAttribute.IsUsedInTypeAttribute;
			}
		}

        /// <summary>
        /// Null unless there is both an implemented relation and a known class on its other side.
        /// </summary>
        public string ReferencedClassName
        {
            get
            {
                if (SchemaObjectAttribute.ImplementedRelation != null)
                {
                    if (SchemaObjectAttribute.RelationOtherSide != null)
                    {
                        return SchemaObjectAttribute.RelationOtherSide.Name;
                    }
                }
                return null;
            }
        }	

        /// <summary>
        /// Same rule as ReferencedClassName, but it returns the name of the attribute on the other
        /// side of the relation.
        /// </summary>
        public string ReferencedAttributeName
        {
            get
            {
                if (SchemaObjectAttribute.ImplementedRelation != null)
                {
                    if (SchemaObjectAttribute.RelationAttributeOtherSide != null)
                    {
                        return SchemaObjectAttribute.RelationAttributeOtherSide.Name;
                    }
                }
                return null;
            }
        }	

		/// <summary>
		/// Guid.Empty plays the role here that null plays for the name-returning members.
		/// </summary>
		public Guid ReferencedClassID
		{
			get
			{
                if (SchemaObjectAttribute.ImplementedRelation != null)
                {
                    if (SchemaObjectAttribute.RelationOtherSide != null)
                    {
                        return SchemaObjectAttribute.RelationOtherSide.ID;
                    }
                }
                return Guid.Empty;
			}
		}

        /// <summary>
        /// Pickup only when the relation targets a class of type PickupValueClass; every other
        /// case, including no relation at all, gives NoPickup.
        /// </summary>
        public PickupAttribute PickupAttribute
        {
            get
            {
                if ((SchemaObjectAttribute.ImplementedRelation != null) && (SchemaObjectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass))
                {
                    return PickupAttribute.Pickup;
                }
                else
                {
                    return PickupAttribute.NoPickup;
                }
            }
        }

        /// <summary>
        /// Adds a third condition to the pickup test: the other-side attribute must have an
        /// IDForVirtualRelation, and that object's Name is returned.
        /// </summary>
        public string PickupAttributeName
        {
            get
            {
				if((SchemaObjectAttribute.ImplementedRelation != null) && (SchemaObjectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass) && (SchemaObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation != null))
				{
                    return SchemaObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.Name;
				}
                else
				{
                    return null;
				}
            }
        }

        /// <summary>
        /// Table for the pickup class, looked up by class name through the PickupBroker singleton;
        /// null when the attribute is not a pickup.
        /// </summary>
        public DataTable PickupTable
        {
            get
            {
                if ((SchemaObjectAttribute.ImplementedRelation != null) && (SchemaObjectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass))
                {
                    return PickupBroker.Instance.GetPickupDataTable(SchemaObjectAttribute.RelationOtherSide.Name);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Same test as PickupTable, but asks the broker for GetPickupAllDataTable instead.
        /// </summary>
        public DataTable FullPickupTable
        {
            get
            {
                if ((SchemaObjectAttribute.ImplementedRelation != null) && (SchemaObjectAttribute.RelationOtherSide.ClassType == ObjectClassType.PickupValueClass))
                {
                    return PickupBroker.Instance.GetPickupAllDataTable(SchemaObjectAttribute.RelationOtherSide.Name);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Looks the key up in the relation's MetaInfo dictionary; the result is null both when
        /// there is no relation and when the key is absent, so callers cannot tell these cases
        /// apart.
        /// </summary>
        public string GetRelationMetaInfo(string name)
        {
            // The name is checked before any relation test, so a null name throws even for an
            // attribute with no relation.
            if (name == null) throw new ArgumentNullException("name");
            if (SchemaObjectAttribute.ImplementedRelation != null)
            {
                if (SchemaObjectAttribute.ImplementedRelation.MetaInfo.ContainsKey(name))
                    return SchemaObjectAttribute.ImplementedRelation.MetaInfo[name].Value;
            }
            return null;
        }
    }
}
