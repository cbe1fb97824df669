/*
 * Carries the security-relevant facts about one object attribute as settable properties. The
 * schema-based constructor copies the attribute's id, value type and name. It sets IsStructure
 * only when the attribute implements a relation whose definition, found by id in the schema
 * builder, defines a tree structure. Neither constructor fills Id, AttributeNumber or the two
 * dimension table names, so they stay at Guid.Empty, 0 and null until set.
 */
using System;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Security
{
	internal class SecurityAttribute 
	{
		#region Fields (8) 

		    private Guid _attributeId;
		    private AttributeType _attributeType;
		    private bool _isStructure;
		    private String _relationDimensionTable;
		    private String _hierarchieDimensionTable;
		    private String _name;
		    private Guid _id;
		    private int _attributeNumber;
		#endregion Fields 

		#region Constructors (2) 

		public SecurityAttribute()
		{   
		}

		public SecurityAttribute(ObjectAttribute securityObjectAttribute, SchemaBuilder schemaBuilder)
			: this()
		{
			_isStructure = false;
			if (securityObjectAttribute.ImplementedRelation != null)
			{
				// This relies on schemaBuilder.Relations holding an entry for the implemented
				// relation's ID.
				var objectRelation = schemaBuilder.Relations[securityObjectAttribute.ImplementedRelation.ID];
				if (objectRelation.DefinesTreeStructure)
				{
					_isStructure = true;
				}
			}

            _attributeId = securityObjectAttribute.ID;
		    _attributeType = securityObjectAttribute.AttributeValueType;
			_name = securityObjectAttribute.Name;
		}
		#endregion Constructors 

		#region Properties (8) 

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public Guid Id
		{
			get => _id;
		    set => _id = value;
		}

		public Guid AttributeId
		{
			get => _attributeId;
		    set => _attributeId = value;
		}

		public int AttributeNumber
		{
			get => _attributeNumber;
		    set => _attributeNumber = value;
		}

		public AttributeType AttributeType
		{
		    get => _attributeType;
		    set => _attributeType = value;
		}

		public bool IsStructure
		{
		    get => _isStructure;
		    set => _isStructure = value;
		}

		public String RelationDimensionTable
		{
			get => _relationDimensionTable;
		    set => _relationDimensionTable = value;
		}

		public String HierarchieDimensionTable
		{
			get => _hierarchieDimensionTable;
		    set => _hierarchieDimensionTable = value;
		}

		#endregion Properties 
	}
}
