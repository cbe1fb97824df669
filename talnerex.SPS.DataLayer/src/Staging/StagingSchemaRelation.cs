/*
 * Builds the staging schema objects for one relation attribute of a staging class. AddRelation
 * creates a relation class, links the owner class to it, tags the attribute's metadata and
 * replaces the class's indexes with a paging index and an ID index. AddCrossReference looks up
 * that relation class by the same name, builds a cross-reference through
 * StagingSchemaClass.AddCrossReference, and keeps a deletion relation between the container class
 * and the cross-reference class matching the expected shape. Both methods set the shared
 * hasChanges flag whenever they alter the schema.
 */
using System.Linq;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Staging
{
	public class StagingSchemaRelation
	{
		private readonly string relationAttributeName;
		private readonly StagingSchemaClass container;
		private readonly string prefix;
		
		internal StagingSchemaRelation( string relationAttributeName, StagingSchemaClass container, string prefix )
		{
			this.relationAttributeName = relationAttributeName;
			this.container = container;
			this.prefix = prefix;
		}

		public string RelationAttributeName
		{
			get { return this.relationAttributeName; }
		}

		internal void AddRelation( SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref bool hasChanges )
		{
			// The class name joins prefix, container and attribute, e.g. "P", "Order", "Lines"
			// gives "P-R-Order-Lines". If it already exists the method returns before setting
			// hasChanges, so a repeated call reports no change.
			if( manager.ContainsClass( this.prefix + "-R-" + this.container.Name + "-" + this.relationAttributeName ) )
				return;

			hasChanges = true;
			// Fetching the owner class can itself set hasChanges.
			var ownerClass = this.container.GetObjectClass( manager, schemaBuilderObjectClass, ref hasChanges );

			//Create the relation class
			var relationClass = new SPSClass( SequentialGuid.NewSqlGuid(), this.prefix + "-R-" + this.container.Name + "-" + this.relationAttributeName, InternalType.Staging, ObjectClassType.StagingClass ) { InternalProtectionLevel = ProtectionLevel.Staging };
			schemaBuilderObjectClass.AddSPSClass( relationClass, PrimaryKeyIndex.PrimaryKeyNotClustered, true );

			//Create the relation
			var newRelation = new SPSRelation( SequentialGuid.NewSqlGuid(), this.prefix + "-R-" + this.container.Name + "-" + this.relationAttributeName, this.relationAttributeName, new SPSClass( ownerClass ), "InnerID", relationClass, ObjectRelationType.ZeroOrOneToMany, InternalType.Staging );
			// The relation ties the owner's attribute to the relation class's "InnerID" as
			// zero-or-one-to-many.
			var relationBuilder = new SchemaBuilderObjectRelation( schemaBuilderObjectClass );
			relationBuilder.AddSPSRelation( newRelation );

			//Update meta infos of the attribute
			var attribute = ownerClass.AttributeTable.FromName( this.relationAttributeName );
			// Marks the attribute as a staging relation. SaveChanges runs before the index work
			// below, which reads the relation class's attributes.
			attribute.UpdateMetaInfo( StagingSchemaClass.StagingAttributeType, "relation" );
			attribute.UpdateMetaInfo( StagingSchemaClass.StagingAttributeName, this.relationAttributeName );
			attribute.UpdateDataSetMetaInfo();
			schemaBuilderObjectClass.SaveChanges( true );

			//Add data indexes
			var dataIndexBuilder = new SchemaBuilderDataIndex( schemaBuilderObjectClass );

			//remove all existing indexes to the attributes
			foreach( SPSAttribute attr in relationClass.AttributeCollection )
			{
				// The indexes are copied to an array first, so removing them does not change the
				// sequence being enumerated.
				var indices = attr.SchemaObjectAttribute.BelongsToIndex.Select( i => i ).ToArray();
				foreach( var schemaDataIndex in indices )
					dataIndexBuilder.RemoveDataIndex( schemaDataIndex );
			}

			//Add paging index
			var pagingName = "IX_" + this.prefix + "_R_" + this.container.Name + "_" + this.relationAttributeName + "_PagingIndex";
			var innerIDAttr = relationClass.AttributeCollection.FromName( "InnerID" );
			var idAttr = relationClass.AttributeCollection.FromName( "ID" );
			// Clustering on InnerID, then ID, stores the rows of one owner together, ordered by
			// ID.
			var pagingIndex = new SPSIndex( SequentialGuid.NewSqlGuid(), pagingName, AttributeIndexType.Clustered ) { Attributes = new[] { innerIDAttr, idAttr } };
			dataIndexBuilder.AddSPSIndex( pagingIndex, true );

			//Add ID index
			var idName = "IX_" + this.prefix + "_R_" + this.container.Name + "_" + this.relationAttributeName + "_ID";
			// A separate non-clustered index on ID alone serves lookups by ID.
			var idIndex = new SPSIndex( SequentialGuid.NewSqlGuid(), idName, AttributeIndexType.Index ) { Attributes = new[] { idAttr } };
			dataIndexBuilder.AddSPSIndex( idIndex, true );
		}

		internal void AddCrossReference( SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref bool hasChanges )
		{
			// The base class is the class on the far side of the container's relation attribute.
			var baseClass = manager.ObjectClasses[this.container.ObjectClass.AttributeTable[this.relationAttributeName].RelationOtherSide.ID];
			var relationClass = manager.GetClass( this.prefix + "-R-" + this.container.Name + "-" + this.relationAttributeName );
			StagingSchemaClass.AddCrossReference( this.prefix, this.container.Name + "-" + this.relationAttributeName, relationClass, baseClass, manager, schemaBuilderObjectClass, ref hasChanges );

			var relationBuilder = new SchemaBuilderObjectRelation( schemaBuilderObjectClass );

			var containerClass = this.container.GetObjectClass( manager, schemaBuilderObjectClass, ref hasChanges );
			var crosReferenceClass = manager.GetClass( this.prefix + "-CR-" + this.container.Name + "-" + this.relationAttributeName );
			//Add Deletion XRef
			ObjectRelation deletionRelation;
			if( manager.ObjectRelations.TryGetValue( this.prefix + "-SR-CR-D-" + this.container.Name + "-" + this.relationAttributeName, out deletionRelation ) )
			{
				// The existing deletion relation is kept only if all four ends match. Left and
				// right classes are compared by reference through the object casts. Any mismatch
				// removes it so it is rebuilt below.
				if( deletionRelation.LeftAttribute.Name != this.relationAttributeName + "-StagingDeletion" || (object)deletionRelation.LeftClass != containerClass || deletionRelation.RightAttribute.Name != "StagingDeletion" || (object)deletionRelation.RightClass != crosReferenceClass )
				{
					hasChanges = true;
					relationBuilder.RemoveRelation( deletionRelation );
					deletionRelation = null;
				}
			}

			// A matching relation returns here without touching hasChanges.
			if( deletionRelation != null )
				return;

			hasChanges = true;
			// The left side is the container's attribute "<attribute>-StagingDeletion", e.g.
			// "Lines-StagingDeletion". The right side is the cross-reference class's
			// "StagingDeletion".
			var deletionXref = new SPSRelation( SequentialGuid.NewSqlGuid(), this.prefix + "-SR-CR-D-" + this.container.Name + "-" + this.relationAttributeName,  this.relationAttributeName + "-StagingDeletion", new SPSClass( containerClass ), "StagingDeletion", new SPSClass( crosReferenceClass ), ObjectRelationType.ZeroOrOneToMany, InternalType.Staging );
			relationBuilder.AddSPSRelation( deletionXref );
		}
	}
}
