/*
 * Mirrors one production class into a staging schema. The constructor resolves the production
 * class by name, BuildStagingSchema picks which of its plain and relation attributes go into the
 * two staging collections, and the OnValidate overloads check entries placed in those collections.
 * GetObjectClass then turns the selection into a real staging class through a
 * SchemaBuilderObjectClass. If that class already exists, it first prunes stale attributes and
 * relation classes; it then adds missing attributes, relations and cross-reference classes, and
 * caches the result so later calls return it at once. Every step that alters the schema raises the
 * shared by-ref hasChanges flag, while the static helpers add or remove one attribute of an
 * existing staging class inside their own serializable transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Staging.Collections;
using talnerex.SPS.DataLayer.Schema.Builder;


namespace talnerex.SPS.DataLayer.Staging
{
    public class StagingSchemaClass
    {
        /// <summary>
        /// Created in the constructor with this instance as owner and emptied again by each
        /// BuildStagingSchema call.
        /// </summary>
        private readonly StagingSchemaAttributeCollection _stagingSchemaAttributes;
        private readonly StagingSchemaRelationCollection _stagingSchemaRelations;
        /// <summary>
        /// Starts as Basic and None in the constructor, is overwritten by BuildStagingSchema, and
        /// is written as text into the meta info of a newly created staging class.
        /// </summary>
        private AttributeCreation _attributeCreation;
        private RelationCreation _relationCreation;
        private readonly String _name;
        private readonly StagingSchemaType _container;
        private readonly String _prefix;
        private readonly ObjectClass _objectClass;
        /// <summary>
        /// Keeps the enum default until set; AddCrossReferences skips the class-level
        /// cross-reference only when this is Cardinality.One.
        /// </summary>
        private Cardinality _cardinality;
        /// <summary>
        /// Cache filled by GetObjectClass; once set, GetObjectClass returns it without touching the
        /// schema again.
        /// </summary>
        private ObjectClass _stagingObjectClass;

        /// <summary>
        /// Meta-info keys written on staging classes and attributes and read back by
        /// RemoveUnusedEntitiesFromSchema to map staging attributes to their production source.
        /// </summary>
        public static readonly String StagingClassCreation;
        public static readonly String StagingAttributeCreation;
        public static readonly String StagingRelationCreation;
        public static readonly String ProductionTypeName;
        public static readonly String ProductionClassName;
        public static readonly String StagingAttributeName;
        public static readonly String StagingClassType;
        public static readonly String StagingAttributeType;

        /// <summary>
        /// Gives each key string a value equal to its field name.
        /// </summary>
        static StagingSchemaClass()
        {
            ProductionTypeName = "ProductionTypeName";
            ProductionClassName = "ProductionClassName";
            StagingAttributeName = "StagingAttributeName";
            StagingAttributeType = "StagingAttributeType";
            StagingAttributeCreation = "StagingAttributeCreation";
            StagingRelationCreation = "StagingRelationCreation";
            StagingClassCreation = "StagingClassCreation";
        }

        /// <summary>
        /// Fails before opening any transaction if the id is unknown, is not a staging class, or
        /// already has an attribute with the new attribute's id or name. Consistent is set only
        /// after SaveChanges returns, so an exception in the builder leaves it unset when the
        /// transaction is disposed.
        /// </summary>
        public static void AddAttributeToStagingClass(Guid classId, SPSAttribute newAttribute)
        {
            SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
            // ContainsClass runs first, so GetClass is only reached for an id that exists.
            if (!schemaManager.ContainsClass(classId) || schemaManager.GetClass(classId).ClassType != ObjectClassType.StagingClass)
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "ClassNotStagingClass", classId);
            ObjectClass objectClass = schemaManager.GetClass(classId);
            if (objectClass.AttributeTable.Contains(newAttribute.ID))
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "ClassContainsAttributeWithId", classId, newAttribute.ID);
            if (objectClass.AttributeTable.Contains(newAttribute.Name))
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "ClassContainsAttributeWithName", classId, newAttribute.Name);
            using (SPSTransaction transaction = new SPSTransaction(IsolationLevel.Serializable) { CommandTimeout = 300 })
            using (SchemaBuilderObjectClass schemaBuilder = new SchemaBuilderObjectClass(schemaManager, transaction, null))
            {
                schemaBuilder.AddSPSAttributeToClass(newAttribute, objectClass);
                schemaBuilder.SaveChanges();
                transaction.Consistent = true;
            }
        }
        /// <summary>
        /// Unlike the add helper, an attribute id the class does not have is not an error: the
        /// method returns without opening a transaction.
        /// </summary>
        public static void RemoveAttributeFromStagingClass(Guid classId, Guid attributeId)
        {
            SchemaManager schemaManager = SPSDataEngine.Instance().BaseSchemaManager;
            if (!schemaManager.ContainsClass(classId) || schemaManager.GetClass(classId).ClassType != ObjectClassType.StagingClass)
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "ClassNotStagingClass", classId);
            ObjectClass objectClass = schemaManager.GetClass(classId);  

            ObjectAttribute serverAttribute;
            if(!objectClass.AttributeTable.TryGetValue(attributeId, out serverAttribute))
            {
                return;
            }

            using (SPSTransaction transaction = new SPSTransaction(IsolationLevel.Serializable) { CommandTimeout = 300 })
            using (SchemaBuilderObjectClass schemaBuilder = new SchemaBuilderObjectClass(schemaManager, transaction, null))
            {
                schemaBuilder.RemoveAttribute(serverAttribute, objectClass);
                schemaBuilder.SaveChanges();
                transaction.Consistent = true;
            }
        }

        /// <summary>
        /// Resolves the production class once, by the same name the staging class will be derived
        /// from, and starts with basic attribute creation and no relations.
        /// </summary>
        internal StagingSchemaClass(String name, StagingSchemaType container, String prefix)
        {
            _stagingSchemaAttributes = new StagingSchemaAttributeCollection(this);
            _stagingSchemaRelations = new StagingSchemaRelationCollection(this);
            _name = name;
            _container = container;
            _prefix = prefix;
            _objectClass = SPSDataEngine.Instance().BaseSchemaManager.GetClass(name);
            _attributeCreation = AttributeCreation.Basic;
            _relationCreation = RelationCreation.None;
        }

        public StagingSchemaAttributeCollection StagingSchemaAttributes
        {
            get { return _stagingSchemaAttributes; }
        }
        public StagingSchemaRelationCollection StagingSchemaRelations
        {
            get { return _stagingSchemaRelations; }
        }
        public String Name
        {
            get { return _name; }
        }
        internal Cardinality Cardinality
        {
            get { return _cardinality; }
            set { _cardinality = value; }
        }
        internal AttributeCreation AttributeCreation
        {
            get { return _attributeCreation; }
            set { _attributeCreation = value; }
        }
        internal RelationCreation RelationCreation
        {
            get { return _relationCreation; }
            set { _relationCreation = value; }
        }
        internal String Prefix
        {
            get { return _prefix; }
        }
        internal ObjectClass ObjectClass
        {
            get { return _objectClass; }
          
        }



        /// <summary>
        /// Rebuilds the selection from scratch, so calling it twice with different modes leaves
        /// only the second result. With Mandatory, a NotAllowNull attribute such as "Price" is
        /// added and an AllowNull "Note" is not. With All, both are added. With any other value,
        /// such as the constructor default Basic, no plain attribute is added at all. Relation
        /// attributes follow the same Mandatory/All rule, but only when relationCreation is not
        /// None.
        /// </summary>
        public void BuildStagingSchema(AttributeCreation attributeCreation, RelationCreation relationCreation)
        {        
            _stagingSchemaAttributes.Clear();
            _stagingSchemaRelations.Clear();

            foreach (ObjectAttribute objectAttribute in _objectClass.AttributeTable)
            {
                // Expression attributes are never staged; OnValidate rejects them too.
                if(objectAttribute.AttributeValueType == AttributeType.ExpressionGuidType)
                    continue;

                // The ToUpper comparison makes the skip case-insensitive, so "Id" and "TimeStamp"
                // are skipped as well.
                if ((objectAttribute.Name.ToUpper() == "ID") || (objectAttribute.Name.ToUpper() == "TIMESTAMP"))
                    continue;

                if (objectAttribute.RoleInRelation == AttributeRelationRole.NoRelation)
                {
                    // A name already in the collection is not added twice.
                    if (_stagingSchemaAttributes.Contains(objectAttribute.Name))
                        continue;

                    if (attributeCreation == AttributeCreation.Mandatory)
                    {
                        if (objectAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
                            _stagingSchemaAttributes.Add(objectAttribute.Name);
                    }
                    else if (attributeCreation == AttributeCreation.All)
                    {
                        _stagingSchemaAttributes.Add(objectAttribute.Name);
                    }
                }
                else if (relationCreation != RelationCreation.None)
                {
                    // Relation attributes go through four filters before the mode check: the other
                    // side being a type class, use in a type attribute, the relation itself being
                    // a staging schema object, and the other side's class type.
                    ObjectRelation objectRelation = objectAttribute.ImplementedRelation;
                    
                    if (objectAttribute.RelationOtherSide != null && objectAttribute.RelationOtherSide.IsTypeClass)
                        continue;

                    if (objectAttribute.IsUsedInTypeAttribute)
                        continue;

                    if (objectRelation.IsSchemaObject == InternalType.Staging)
                        continue;

                    // Relations whose other side is a view-based, staging, query-result or
                    // language class are dropped; OnValidate for relations rejects the same four
                    // class types.
                    if (objectAttribute.RelationOtherSide.ClassType == ObjectClassType.ViewBasedClass ||
                        objectAttribute.RelationOtherSide.ClassType == ObjectClassType.StagingClass ||
                        objectAttribute.RelationOtherSide.ClassType == ObjectClassType.QueryResultClass ||
                        objectAttribute.RelationOtherSide.ClassType == ObjectClassType.LanguageClass)
                        continue;

                    if (relationCreation == RelationCreation.Mandatory)
                    {
                        if (objectAttribute.AllowNull == AttributeAllowNull.NotAllowNull)
                            _stagingSchemaRelations.Add(objectAttribute.Name);
                    }
                    else if (relationCreation == RelationCreation.All)
                    {
                        _stagingSchemaRelations.Add(objectAttribute.Name);
                    }
                }
            }
            // The modes are stored only after the collections are rebuilt, so a later
            // GetObjectClass records the modes that produced the current selection.
            _attributeCreation = attributeCreation;
            _relationCreation = relationCreation;
        }
        /// <summary>
        /// Rejects a staging attribute that the production class lacks or that is internal,
        /// relation-based or expression-based. Internal names are compared in upper case: with a
        /// container TypeName of "Order", "UsedInTypeOrder" is rejected, as are "id" and
        /// "Timestamp".
        /// </summary>
        internal void OnValidate(StagingSchemaAttribute stagingSchemaAttribute)
        {
            if (!_objectClass.AttributeTable.Contains(stagingSchemaAttribute.Name))
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameNotBelongsToClass", stagingSchemaAttribute.Name, _name);
            ObjectAttribute objectAttribute = _objectClass.AttributeTable[stagingSchemaAttribute.Name];
            if (objectAttribute.Name.ToUpper() == "USEDINTYPE" + _container.TypeName.ToUpper() ||
                objectAttribute.Name.ToUpper() == "ID" ||
                objectAttribute.Name.ToUpper() == "TIMESTAMP")
                  throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameInternalAttribute", stagingSchemaAttribute.Name);
            if(objectAttribute.RoleInRelation != AttributeRelationRole.NoRelation)
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameRelationAttribute", stagingSchemaAttribute.Name);
            if (objectAttribute.AttributeValueType == AttributeType.ExpressionGuidType)
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameExpressionAttribute", stagingSchemaAttribute.Name);
        }
        /// <summary>
        /// A relation entry must name a production attribute that takes part in a relation and is
        /// not a used-in-type attribute. Its other side must not be one of the four class types
        /// that BuildStagingSchema also skips.
        /// </summary>
        internal void OnValidate(StagingSchemaRelation stagingSchemaRelation)
        {
            if (!_objectClass.AttributeTable.Contains(stagingSchemaRelation.RelationAttributeName))
                throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameNotBelongsToClass", stagingSchemaRelation.RelationAttributeName, _name);
            ObjectAttribute objectAttribute = _objectClass.AttributeTable[stagingSchemaRelation.RelationAttributeName];
            if(objectAttribute.IsUsedInTypeAttribute || objectAttribute.RoleInRelation == AttributeRelationRole.NoRelation)
                 throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameNoRelationAttribute", stagingSchemaRelation.RelationAttributeName);
            if (objectAttribute.RelationOtherSide.ClassType == ObjectClassType.ViewBasedClass ||
                objectAttribute.RelationOtherSide.ClassType == ObjectClassType.StagingClass ||
                objectAttribute.RelationOtherSide.ClassType == ObjectClassType.QueryResultClass ||
                objectAttribute.RelationOtherSide.ClassType == ObjectClassType.LanguageClass)
                  throw new SPSSchemaBuilderException(typeof(StagingSchemaClass), "AttributeNameCannotBeAdded", stagingSchemaRelation.RelationAttributeName);
        }

        /// <summary>
        /// Derives the staging class name from the container's prefix: with Prefix "STG" and name
        /// "Customer" the class is "STG-Customer". Without a cached class, it either prunes an
        /// existing one or creates it. It then copies missing selected attributes, adds relations,
        /// and adds cross references, in that order, all through one builder made from
        /// schemaBuilderPublicSchemaClass.
        /// </summary>
        internal ObjectClass GetObjectClass(SchemaManager manager, SchemaBuilderPublicSchemaClass schemaBuilderPublicSchemaClass, ref Boolean hasChanges)
        {
            if (_stagingObjectClass != null)
                return _stagingObjectClass;
            
            SchemaBuilderObjectClass schemaBuilderObjectClass = new SchemaBuilderObjectClass(schemaBuilderPublicSchemaClass);

            var objectClass = manager.GetClass(_container.Prefix + "-" + _name);
            if (objectClass != null)
            {
                // The cache is set before pruning because RemoveUnusedEntitiesFromSchema reads
                // _stagingObjectClass.
                _stagingObjectClass = objectClass;
                RemoveUnusedEntitiesFromSchema(manager, schemaBuilderObjectClass, ref hasChanges);
            }
            else
            {
                hasChanges = true;
                // A new class records the production class name and both creation modes as meta
                // info. It is then fetched again by name so that _stagingObjectClass is the
                // manager's ObjectClass rather than the SPSClass description.
                SPSClass spsClass = new SPSClass(SequentialGuid.NewSqlGuid(), _container.Prefix + "-" + _name, InternalType.Staging, ObjectClassType.StagingClass);
                spsClass.SPSMetaInfo.Add(ProductionClassName, _name);
                spsClass.SPSMetaInfo.Add(StagingAttributeCreation, _attributeCreation.ToString());
                spsClass.SPSMetaInfo.Add(StagingRelationCreation, _relationCreation.ToString());
                spsClass.InternalProtectionLevel = ProtectionLevel.Staging;
                schemaBuilderObjectClass.AddSPSClass(spsClass, PrimaryKeyIndex.PrimaryKeyNotClustered, true);
                _stagingObjectClass = manager.GetClass(_container.Prefix + "-" + _name);            
            }

            foreach (StagingSchemaAttribute stagingSchemaAttribute in _stagingSchemaAttributes)
            {
                // Names already present on the staging class are skipped, so reruns only add what
                // is missing, including attributes the pruning step just removed.
                if(_stagingObjectClass.AttributeTable.Contains(stagingSchemaAttribute.Name))
                   continue;

                ObjectAttribute productionObjectAttribute = _objectClass.AttributeTable[stagingSchemaAttribute.Name];
                if (productionObjectAttribute.AttributeValueType == AttributeType.CurrencyCode) // added via currency -> no nedd to add it here
                    continue;
      
                hasChanges = true;
                SPSAttribute spsAttribute = GetAttributeCopy(productionObjectAttribute);
                schemaBuilderObjectClass.AddSPSAttributeToClass(spsAttribute, _stagingObjectClass);

                // Adding a currency attribute also puts a companion code attribute on the staging
                // class. That companion is looked up by the added name plus "__CC" and tagged with
                // the production name plus "__CC", so "Amount" maps to "Amount__CC".
                if(productionObjectAttribute.AttributeValueType == AttributeType.Currency)
                {
                    ObjectAttribute currencyCOde = _stagingObjectClass.AttributeTable.FromName(spsAttribute.Name + "__CC");
                    currencyCOde.UpdateMetaInfo(StagingAttributeName, productionObjectAttribute.Name + "__CC");
                    currencyCOde.UpdateMetaInfo(StagingAttributeType, "production");
                    currencyCOde.UpdateDataSetMetaInfo();
                }
            }

            AddRelations(manager, schemaBuilderObjectClass, ref hasChanges);
            AddCrossReferences(manager, schemaBuilderObjectClass, ref hasChanges);

            return _stagingObjectClass;
        }
        /// <summary>
        /// The copy gets a new id and is always AllowNull, whatever the production attribute
        /// allows. It keeps the production name, type, length, proxy role, scale and precision, and
        /// its meta info records the production name, which the pruning step later compares
        /// against.
        /// </summary>
        private SPSAttribute GetAttributeCopy(ObjectAttribute objectAttribute)
        {
            SPSAttribute spsAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), objectAttribute.Name, AttributeAllowNull.AllowNull,
                                                         objectAttribute.AttributeValueType, objectAttribute.AttributeLength,
                                                         objectAttribute.UseForProxy, InternalType.Staging, true);
            spsAttribute.Scale = objectAttribute.Scale;
            spsAttribute.Precision = objectAttribute.Precision;

            spsAttribute.SPSMetaInfo.Add(StagingAttributeName, objectAttribute.Name);
            spsAttribute.SPSMetaInfo.Add(StagingAttributeType, "production");

            return spsAttribute;
        }
        /// <summary>
        /// Delegates each selected relation to the relation entry itself, passing the same builder
        /// and flag.
        /// </summary>
        internal void AddRelations(SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref Boolean hasChanges)
        {
            foreach (StagingSchemaRelation stagingSchemaRelation in _stagingSchemaRelations)
            {
                stagingSchemaRelation.AddRelation(manager, schemaBuilderObjectClass, ref hasChanges);
            }
        }
        /// <summary>
        /// Does nothing if no production class named _name exists. Otherwise it gathers all
        /// removals into three lists first and applies them afterwards, so nothing is removed while
        /// the staging attribute table is being enumerated.
        /// </summary>
        internal void RemoveUnusedEntitiesFromSchema(SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref Boolean hasChanges)
        {
            ObjectClass productionClass;

            if (!manager.ObjectClasses.TryGetValue(_name, out productionClass))
                return;

            List<ObjectAttribute> removeAttributes = new List<ObjectAttribute>();
            List<ObjectClass> removeClasses = new List<ObjectClass>();
            List<ObjectClass> removeCrossReferenceClasses = new List<ObjectClass>();

            foreach (ObjectAttribute stagingAttribute in _stagingObjectClass.AttributeTable)
            {
                // Attributes without a production-name key are left alone; the "Staging-CR"
                // attribute added by AddCrossReference only gets the type key, so it is never
                // pruned here. Currency codes are also skipped, since they come with their
                // currency attribute.
                if (!stagingAttribute.MetaInfo.ContainsKey(StagingAttributeName) || stagingAttribute.AttributeValueType == AttributeType.CurrencyCode)
                     continue;

                if (stagingAttribute.RoleInRelation == AttributeRelationRole.NoRelation)
                {
                    // The mapped production name is taken from Value, falling back to CustomValue
                    // when Value is null.
                    string samePropertyNameInProduction = stagingAttribute.MetaInfo[StagingAttributeName].Value ?? stagingAttribute.MetaInfo[StagingAttributeName].CustomValue;
                    ObjectAttribute productionProperty;
                    // A plain staging attribute is queued for removal when its production
                    // counterpart is gone, has become a relation, or differs in type, length,
                    // scale or precision. For example, a production length changed from 50 to 100
                    // removes the staging copy.
                    if (!productionClass.AttributeTable.TryGetValue(samePropertyNameInProduction, out productionProperty) || productionProperty.AttributeValueType != stagingAttribute.AttributeValueType || productionProperty.AttributeLength!=stagingAttribute.AttributeLength || productionProperty.Scale!=stagingAttribute.Scale || productionProperty.Precision!=stagingAttribute.Precision || productionProperty.RoleInRelation != AttributeRelationRole.NoRelation)
                    {
                        removeAttributes.Add(stagingAttribute);
                    }
                }
                else if (stagingAttribute.MetaInfo.ContainsKey(StagingAttributeType))
                {
                    // Only entries tagged "relation" are examined; other values, such as
                    // "crossreference" or "production", fall through untouched.
                    string isCrossrefOrRelation = stagingAttribute.MetaInfo[StagingAttributeType].Value ?? stagingAttribute.MetaInfo[StagingAttributeType].CustomValue;

                    if (isCrossrefOrRelation == "relation")
                    {
                        string samePropertyNameInProduction = stagingAttribute.MetaInfo[StagingAttributeName].Value ?? stagingAttribute.MetaInfo[StagingAttributeName].CustomValue;
                        ObjectAttribute productionProperty;
                        if (productionClass.AttributeTable.TryGetValue(samePropertyNameInProduction, out productionProperty) && productionProperty.RoleInRelation != AttributeRelationRole.NoRelation)
                            continue;

                        // For a relation attribute no longer backed by a production relation, the
                        // related staging classes are queued by name. With prefix "STG", Name
                        // "Customer" and attribute "Owner", these are "STG-R-Customer-Owner" and
                        // "STG-CR-Customer-Owner", each only if it exists.
                        if(manager.ContainsClass(_prefix+ "-R-" + Name +"-"+stagingAttribute.Name))
                            removeClasses.Add(manager.GetClass(_prefix + "-R-" + Name + "-" + stagingAttribute.Name));
                        if (manager.ContainsClass(_prefix + "-CR-" + Name + "-" + stagingAttribute.Name))
                            removeCrossReferenceClasses.Add(manager.GetClass(_prefix + "-CR-" + Name + "-" + stagingAttribute.Name));
                    }
                }
            }

            // Each applied removal raises hasChanges: attributes first, then relation classes,
            // then cross-reference classes.
            foreach (ObjectAttribute removeAttribute in removeAttributes)
            {
                hasChanges = true;
                schemaBuilderObjectClass.RemoveAttribute(removeAttribute, _stagingObjectClass);
            }

            foreach (ObjectClass removeClass in removeClasses)
            {
                hasChanges = true;
                schemaBuilderObjectClass.RemoveClass(removeClass);
            }

            foreach (ObjectClass removeClass in removeCrossReferenceClasses)
            {
                hasChanges = true;
                schemaBuilderObjectClass.RemoveClass(removeClass);
            }
        }
        internal void AddCrossReferences(SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref Boolean hasChanges)
        {
            // The class-level cross-reference is skipped only for Cardinality.One. Relation
            // cross-references are still added for every staged relation.
            if (_cardinality != Cardinality.One)
            {
                // The production class is fetched again from the passed manager by the id resolved
                // in the constructor.
                ObjectClass stagingClass = _stagingObjectClass;
                ObjectClass productionClass = manager.GetClass(_objectClass.ID);
                AddCrossReference(_prefix, _name, stagingClass, productionClass, manager, schemaBuilderObjectClass, ref hasChanges);
            }
            
            foreach (StagingSchemaRelation stagingSchemaRelation in _stagingSchemaRelations)
            {
              stagingSchemaRelation.AddCrossReference(manager, schemaBuilderObjectClass, ref hasChanges);
            }
        }
        /// <summary>
        /// Ensures a cross-reference class prefix-"CR"-name exists, linked to the staging class by
        /// relation prefix-"SR-CR"-name and to the production class by prefix-"PR-CR"-name. With
        /// "STG" and "Customer", these are "STG-CR-Customer", "STG-SR-CR-Customer" and
        /// "STG-PR-CR-Customer", and the production-side attribute is "STG-Production-CR-Customer".
        /// It saves whenever anything changed and rebuilds indexes only when the cross-reference
        /// part changed.
        /// </summary>
        internal static void AddCrossReference(string prefix, string name, ObjectClass stagingClass, ObjectClass productionClass,
                                               SchemaManager manager, SchemaBuilderObjectClass schemaBuilderObjectClass, ref Boolean hasChanges)
        {
             // Add mandatory technical attributes
            List<SPSAttribute> attributes = new List<SPSAttribute> 
                                          {
                                            new SPSAttribute(SequentialGuid.NewSqlGuid(), "Import-Action", AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.NotForProxy, InternalType.Staging, true) {DefaultValue = 0},
                                            new SPSAttribute(SequentialGuid.NewSqlGuid(), "Import-Check", AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.NotForProxy, InternalType.Staging, true) {DefaultValue = 0},
                                            new SPSAttribute(SequentialGuid.NewSqlGuid(), "Import-ClassCheck", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.NotForProxy, InternalType.Staging, true),
                                            new SPSAttribute(SequentialGuid.NewSqlGuid(), "Import-NewID", AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.NotForProxy, InternalType.Staging, true),
                                            new SPSAttribute(SequentialGuid.NewSqlGuid(), "Import-Helper", AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.NotForProxy, InternalType.Staging, true) {DefaultValue = 0}
                                          };

            SPSClass spsClass;
            ObjectClass objectClass;
            // A missing class is created with all five attributes and fetched again by name. An
            // existing class only gets the attributes it lacks by name; existing ones are not
            // compared or altered.
            if (!manager.ObjectClasses.TryGetValue(prefix + "-CR-" + name, out objectClass))
            {
                hasChanges = true;
                spsClass = new SPSClass(SequentialGuid.NewSqlGuid(), prefix + "-CR-" + name, InternalType.Staging, ObjectClassType.StagingClass);
                foreach (SPSAttribute spsAttribute in attributes)
                {
                    spsClass.AttributeCollection.InternalAdd(spsAttribute);                   
                }
                spsClass.InternalProtectionLevel = ProtectionLevel.Staging;
                schemaBuilderObjectClass.AddSPSClass(spsClass, PrimaryKeyIndex.PrimaryKeyNotClustered, true);         
                objectClass = manager.GetClass(prefix + "-CR-" + name);                
            }
            else
            {
                UpdateClassAttributes(objectClass, schemaBuilderObjectClass, ref hasChanges, attributes.ToArray());
            }
            
            SchemaBuilderObjectRelation schemaBuilderObjectRelation = new SchemaBuilderObjectRelation(schemaBuilderObjectClass);
            // Kept apart from hasChanges, which may already be true from the caller, so that index
            // rebuilding depends only on cross-reference changes.
            Boolean hasChangesCrossRef = false;

            ObjectRelation stagingCrossRefrelation;
            if (manager.ObjectRelations.TryGetValue(prefix + "-SR-CR-" + name, out stagingCrossRefrelation))
            {
                // An existing staging relation is kept only if both attribute names and both
                // classes match; any mismatch removes it so it is recreated below.
                if ((stagingCrossRefrelation.LeftAttribute.Name != "Staging-CR") ||
                    (stagingCrossRefrelation.LeftClass != stagingClass) ||
                    (stagingCrossRefrelation.RightAttribute.Name != "Staging") ||
                    (stagingCrossRefrelation.RightClass != objectClass))
                {
                    hasChanges = true;
                    schemaBuilderObjectRelation.RemoveRelation(stagingCrossRefrelation);
                    stagingCrossRefrelation = null;
                }
            }
            if (stagingCrossRefrelation == null)
            {
                hasChanges = true;
                SPSRelation relation = new SPSRelation(SequentialGuid.NewSqlGuid(), prefix + "-SR-CR-" + name, "Staging-CR",
                                                       new SPSClass(stagingClass),
                                                       "Staging", new SPSClass(objectClass),
                                                       ObjectRelationType.ZeroOrOneToMany,
                                                       InternalType.Staging);
                schemaBuilderObjectRelation.AddSPSRelation(relation);
                // The new relation gives the staging class a "Staging-CR" attribute, tagged
                // "crossreference" rather than "relation", so the relation branch of the pruning
                // step ignores it.
                ObjectAttribute stagingAttribute = stagingClass.AttributeTable.FromName("Staging-CR");
                stagingAttribute.UpdateMetaInfo(StagingAttributeType, "crossreference");
                stagingAttribute.UpdateDataSetMetaInfo();
                hasChangesCrossRef = true;
            }

            ObjectRelation productionCrossRefrelation;
            if (manager.ObjectRelations.TryGetValue(prefix + "-PR-CR-" + name, out productionCrossRefrelation))
            {
                // Checked like the staging relation, except that the expected production-side
                // attribute name embeds prefix and name.
                if ((productionCrossRefrelation.LeftAttribute.Name != prefix+"-Production-CR-"+name) ||
                    (productionCrossRefrelation.LeftClass != productionClass) ||
                    (productionCrossRefrelation.RightAttribute.Name != "Production") ||
                    (productionCrossRefrelation.RightClass != objectClass))
                {
                    hasChanges = true;
                    schemaBuilderObjectRelation.RemoveRelation(productionCrossRefrelation);
                    productionCrossRefrelation = null;
                }
            }
            if (productionCrossRefrelation == null)
            {
                hasChanges = true;
                SPSRelation relation = new SPSRelation(SequentialGuid.NewSqlGuid(), prefix + "-PR-CR-" + name, prefix+"-Production-CR-"+name,
                                                       new SPSClass(productionClass),
                                                       "Production", new SPSClass(objectClass),
                                                       ObjectRelationType.ZeroOrOneToMany,
                                                       InternalType.Staging);
                schemaBuilderObjectRelation.AddSPSRelation(relation);
                hasChangesCrossRef = true;
            }

            // add indices
            if (manager.DataIndexTable.FromName(String.Format("IX_CR_{0}_Production", objectClass.ID)) == null)
                hasChangesCrossRef = true;

            // Saves whenever either flag is set, including when only the caller's earlier steps
            // raised hasChanges; without a cross-reference change the method stops after saving.
            if (hasChanges || hasChangesCrossRef)
                schemaBuilderObjectClass.SaveChanges();

            if (!hasChangesCrossRef)
                return;

            SchemaBuilderDataIndex schemaBuilderDataIndex = new SchemaBuilderDataIndex(schemaBuilderObjectClass);
            // Every index touching any attribute of the cross-reference class is dropped before
            // the three are recreated. The ToArray copy keeps removal from changing the sequence
            // being iterated.
            foreach (var item in objectClass.AttributeTable)
            {
                foreach (SchemaDataIndex index in item.BelongsToIndex.Select(i => i).ToArray())
                    schemaBuilderDataIndex.RemoveDataIndex(index);
            }
        
            // All three index names embed the class id. The paging index keys Import-Action and
            // Staging with Production in the second list; the staging index keys Staging alone;
            // the production index keys Import-Action and Production with Staging in the second
            // list.
            String indexName = String.Format("IX_CR_{0}_PagingIndex", objectClass.ID);
            ObjectAttribute actionAttribute = objectClass.AttributeTable.FromName("Import-Action");
            ObjectAttribute stagingObjectAttribute = objectClass.AttributeTable.FromName("Staging");
            ObjectAttribute productionObjectAttribute = objectClass.AttributeTable.FromName("Production");
            schemaBuilderDataIndex.AddIndex(SequentialGuid.NewSqlGuid(), indexName, true, AttributeIndexType.Index, objectClass,
                                            new List<ObjectAttribute>(2) { actionAttribute, stagingObjectAttribute },
                                            new List<ObjectAttribute>(1) { productionObjectAttribute });

            indexName = String.Format("IX_CR_{0}_Staging", objectClass.ID);
            schemaBuilderDataIndex.AddIndex(SequentialGuid.NewSqlGuid(), indexName, true, AttributeIndexType.Index, objectClass,
                                            new List<ObjectAttribute>(1) { stagingObjectAttribute },
                                            new List<ObjectAttribute>(2) { actionAttribute, productionObjectAttribute });

            indexName = String.Format("IX_CR_{0}_Production", objectClass.ID);
            schemaBuilderDataIndex.AddIndex(SequentialGuid.NewSqlGuid(), indexName, true, AttributeIndexType.Index, objectClass,
                                            new List<ObjectAttribute>(2) { actionAttribute, productionObjectAttribute },
                                            new List<ObjectAttribute>(1) { stagingObjectAttribute });
        }

        /// <summary>
        /// Adds only attributes whose name is absent, raising hasChanges just for those; with every
        /// name present, it changes nothing.
        /// </summary>
        private static void UpdateClassAttributes(ObjectClass objectClass, SchemaBuilderObjectClass schemaBuilderObjectClass, ref Boolean hasChanges, params SPSAttribute[] attributes)
        {
            foreach (SPSAttribute spsAttribute in attributes)
            {
                if (!objectClass.AttributeTable.Contains(spsAttribute.Name))
                {
                    hasChanges = true;
                    schemaBuilderObjectClass.AddSPSAttributeToClass(spsAttribute, objectClass);
                } 
            }
        }
    }
}
