/*
 * Builds and maintains the database schema behind row security: a fixed set of internal security
 * tables, then dimension classes, grouping columns, indexes, triggers and views for one chosen
 * base class and its chosen attributes. The internal Build takes the schema write lock, validates
 * the base class and attribute names, creates the fixed tables once through InitBaseSchema, turns
 * names into attribute IDs and passes them to a second instance bound to the same transaction.
 * That instance compares the request with the stored SecuritySchema, returns early when they
 * match, otherwise builds and saves a new layout. Each schema object is registered through a
 * SchemaBuilder* helper and also added with AddOnlyToCollection to the in-memory _schemaBuilder
 * collections, keeping both views in step.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Schema;
using System.Threading;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Builder.Hierarchie;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;


namespace talnerex.SPS.DataLayer.Security
{
    /// <summary>
    /// Works on one SchemaManager and one transaction per instance; the methods below read and fill
    /// the shared SecuritySchema held by the manager's SecurityManager.
    /// </summary>
    internal class SecuritySchemaBuilder
    {
        /// <summary>
        /// Source of the live schema (classes, attributes, types) and of the SecurityManager whose
        /// SecuritySchema every method reads or fills.
        /// </summary>
        readonly SchemaManager _schemaManager;

        /// <summary>
        /// In-memory builder view of the schema; every class, relation, type and index created here
        /// is added to its collections after being registered, so later lookups by name or ID in
        /// the same run find it.
        /// </summary>
        readonly SchemaBuilder _schemaBuilder;

        /// <summary>
        /// Transaction used by BuildNewSchema and SaveSecuritySchema; the public Build uses its own
        /// spsTransaction argument instead and hands it to a second instance.
        /// </summary>
        readonly SPSTransaction _transaction;


        /// <summary>
        /// Entry point: requires the base class to exist and to contain every named attribute, else
        /// throws before any table is made. An empty name array gives an empty attribute list and
        /// still runs the rest. Ends by resetting security rules to defaults and marking security
        /// as initialized.
        /// </summary>
        internal void Build (Guid securityBaseClassId, string[] securityAttributeNames, SPSTransaction spsTransaction)
        {
            // The lock is shared by the whole data engine, so holding its writer side blocks every
            // other schema reader for the duration.
            ReaderWriterLock schemaLock = SPSDataEngine.Instance().SchemaLock;
            // Records which acquisition path was taken so the finally block undoes exactly that
            // one.
            bool schemaLockUpgraded = false;
            // The cookie is only filled and used on the upgrade path; on the plain acquire path it
            // stays default.
            System.Threading.LockCookie cookie = new System.Threading.LockCookie ();

            try
            {
                // With ReaderWriterLock a thread that already holds a reader lock must upgrade;
                // requesting the writer lock directly would wait on its own reader lock forever,
                // given the infinite timeout.
                if (schemaLock.IsReaderLockHeld)
                {
                    // The cookie remembers the reader state so DowngradeFromWriterLock can restore
                    // it later.
                    cookie = schemaLock.UpgradeToWriterLock (-1);
                    schemaLockUpgraded = true;
                }
                else
                {
                    // A timeout of -1 waits without limit for all other readers and writers to
                    // leave.
                    schemaLock.AcquireWriterLock (-1);
                }
                //----------------check validity
                if (!_schemaManager.ContainsClass (securityBaseClassId))
                    throw new SPSDataEngineException (typeof (SecuritySchemaBuilder), "SecurityBaseClassNotExits",
                        securityBaseClassId);

                // Class lookup comes after the existence check, so GetClass always receives a
                // known ID here.
                ObjectClass clazz = _schemaManager.GetClass (securityBaseClassId);

                //Base Schema
                InitBaseSchema (spsTransaction);

                // Sized to the name count because each name yields exactly one ID or an exception.
                List<Guid> securityAttributeIds = new List<Guid> (securityAttributeNames.Length);

                // Stops at the first unknown name; the fixed base tables created above stay in
                // place even when this throws.
                foreach (string name in securityAttributeNames)
                {
                    if (!clazz.AttributeTable.Contains (name))
                        throw new SPSDataEngineException (typeof (SecuritySchemaBuilder),
                            "SecurityBaseClassNotContainsAttribute", securityBaseClassId, name);

                    // Names are resolved to IDs here because the private Build and its validation
                    // work only with attribute IDs.
                    securityAttributeIds.Add (clazz.AttributeTable[name].ID);
                }
                // A fresh instance is created so its _transaction, and therefore BuildNewSchema
                // and SaveSecuritySchema, run on the caller's spsTransaction.
                SecuritySchemaBuilder schemaBuilder = new SecuritySchemaBuilder (_schemaManager, spsTransaction);
                // The List<Guid> argument selects the private Build overload, which does the
                // comparison and the actual schema work.
                schemaBuilder.Build (securityBaseClassId, securityAttributeIds);
                //Reset Roles
                _schemaManager.SecurityManager.ForceResetSecurityRulesToDefault (spsTransaction);

                // Reached only when every step above succeeded; any exception leaves the flag
                // unchanged.
                _schemaManager.IsSecurityInitialized = true;
            }
            finally
            {
                // Restores the thread's original lock state: an upgraded lock returns to reader
                // mode, a directly acquired writer lock is released.
                if (schemaLockUpgraded)
                {
                    schemaLock.DowngradeFromWriterLock (ref cookie);
                }
                else
                {
                    schemaLock.ReleaseWriterLock ();
                }
            }
        }

        /// <summary>
        /// Creates the fixed security tables once; presence of the type group class alone is taken
        /// as proof that all of them exist, so a partly built set is not completed here.
        /// </summary>
        void InitBaseSchema (SPSTransaction spsTransaction)
        {
            if (_schemaManager.ObjectClasses.Contains (SecurityConstants.SecurityTypeGroupClassId))
                return; // SchemaExists

            // Set only when the tables are actually created, and it is not reset here, so it stays
            // set on the transaction for the rest of its use.
            spsTransaction.IgnoreHistoryContext = true;

            // The class builder is disposed when the block ends, after ReadSecuritySchema has
            // reloaded the security schema from the new tables.
            using (SchemaBuilderObjectClass classBuilder = new SchemaBuilderObjectClass (_schemaManager, spsTransaction, _schemaBuilder))
            {
                //---------------------------------------------------------
                //SecuritySchemata-Tables
                //Table SecurityGroup
                SPSClass typeGroupClass = new SPSClass(SecurityConstants.SecurityTypeGroupClassId,
                    SecurityConstants.SecurityTypeGroupClassName, InternalType.Internal, ObjectClassType.BasicSchemaClass);


                // A mandatory Name column of up to 100 characters; its ID is a new sequential GUID
                // rather than a constant, unlike most attributes in this method.
                SPSAttribute secGroupAttName = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Name",
                    AttributeAllowNull.NotAllowNull, AttributeType.StringType, 100, AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);

                // Added to the class before AddSPSClass, so the column is created together with
                // the table.
                typeGroupClass.AttributeCollection.InternalAdd(secGroupAttName);

                // Each fixed class gets internal protection before registration so it is created
                // with that level.
                typeGroupClass.InternalProtectionLevel = ProtectionLevel.Internal;
                // Registers the table with a clustered primary key; the class is then added to the
                // builder collection so the relation below can refer to it.
                classBuilder.AddSPSClass (typeGroupClass, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
                // Keeps the in-memory builder in step with the class just registered.
                _schemaBuilder.Classes.AddOnlyToCollection (typeGroupClass);

                //Table SecurityGroup-To-Class
                SPSClass typeClass = _schemaBuilder.Classes.FromName("BasicSchemaObjectType");
                // Many-to-many link between the existing BasicSchemaObjectType class and the new
                // type group class, so a type can belong to several groups and a group can hold
                // several types.
                SPSRelation tg2TRel = new SPSRelation(SecurityConstants.SecurityTypeGroupToTypeRelationId,
                    SecurityConstants.SecurityTypeGroupToTypeRelationName, "SecurityGroup", typeClass, "Member",
                    typeGroupClass, ObjectRelationType.ManyToMany, InternalType.Internal);

                // One relation builder serves both relations made on the object type class in this
                // method.
                SchemaBuilderObjectRelation objRelBuilder = new SchemaBuilderObjectRelation (classBuilder);
                objRelBuilder.AddSPSRelation(tg2TRel);
                _schemaBuilder.Relations.AddOnlyToCollection(tg2TRel);


                //Table SecuritySchemaDefinition
                SPSClass secSchemaDefinitionClass = new SPSClass(SecurityConstants.SecuritySchemaDefinitionClassId,
                    SecurityConstants.SecuritySchemaDefinitionClassName, InternalType.Internal, ObjectClassType.CustomClass);

                // The first three definition columns are mandatory: a class GUID, an attribute
                // GUID and an int type code.
                SPSAttribute secSchemaDefinitionIsAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaDefinitionAttributeClassId, SecurityConstants.SecuritySchemaDefinitionAttributeNameClassId,
                    Schema.AttributeAllowNull.NotAllowNull, Schema.AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);

                SPSAttribute secSchemaDefinitionReferenceAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaDefinitionAttributeAttributeId, SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeId,
                    AttributeAllowNull.NotAllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);

                // Int column for the type code; like the two GUID columns before it, no default is
                // set, so inserts must supply it.
                SPSAttribute secSchemaDefinitionTypeIdAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaDefinitionAttributeAttributeType, SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeType,
                    AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);


                // Bool flag defaulting to 0, so rows that do not set it count as having no
                // structure.
                SPSAttribute secSchemaDefinitionTypeOfAttributeAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaDefinitionAttributeAttributeHasStructure, SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeHasStructure,
                    AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);
                // The default is given as the integer 0 rather than false; the bool column
                // receives it as such.
                secSchemaDefinitionTypeOfAttributeAttribute.DefaultValue = 0;



                // All four columns are added to the class before it is registered, so they are
                // created with the table.
                secSchemaDefinitionClass.AttributeCollection.AddOnlyToCollection(secSchemaDefinitionIsAttribute);
                secSchemaDefinitionClass.AttributeCollection.AddOnlyToCollection(secSchemaDefinitionReferenceAttribute);
                secSchemaDefinitionClass.AttributeCollection.AddOnlyToCollection(secSchemaDefinitionTypeIdAttribute);
                secSchemaDefinitionClass.AttributeCollection.AddOnlyToCollection(secSchemaDefinitionTypeOfAttributeAttribute);

                secSchemaDefinitionClass.InternalProtectionLevel = ProtectionLevel.Internal;
                // Registered after its columns are complete; the view relation below needs this
                // class in place.
                classBuilder.AddSPSClass (secSchemaDefinitionClass, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
                _schemaBuilder.Classes.AddOnlyToCollection (secSchemaDefinitionClass);



                //Table SecurityTypeRule
                SPSClass secTypeRule = new SPSClass (SecurityConstants.PLSCTypeRule.Id,
                    "PLSCTypeRule", InternalType.Internal, ObjectClassType.CustomClass);

                // Four mandatory int rights columns (read, write, insert, delete), each defaulting
                // to 0, so a new rule row carries a value in every right.
                SPSAttribute secTypeReadAttribute = new SPSAttribute (SecurityConstants.PLSCTypeRule.ReadId,
                    SecurityConstants.PLSCTypeRule.Read, AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0,   AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                // Default 0 lets a rule row be inserted without stating this right.
                secTypeReadAttribute.DefaultValue = 0;
                SPSAttribute secTypeWriteAttribute = new SPSAttribute (SecurityConstants.PLSCTypeRule.WriteId,
                    SecurityConstants.PLSCTypeRule.Write, AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0,   AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                secTypeWriteAttribute.DefaultValue = 0;
                SPSAttribute secTypeInsertAttribute = new SPSAttribute (SecurityConstants.PLSCTypeRule.InsertId,
                    SecurityConstants.PLSCTypeRule.Insert, AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0,   AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                secTypeInsertAttribute.DefaultValue = 0;
                SPSAttribute secTypeDeleteAttribute = new SPSAttribute (SecurityConstants.PLSCTypeRule.DeleteId,
                    SecurityConstants.PLSCTypeRule.Delete, AttributeAllowNull.NotAllowNull, AttributeType.IntType, 0,   AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                secTypeDeleteAttribute.DefaultValue = 0;


                // The three int scalar bounds and the GUID scalar are nullable with no default, so
                // a rule can leave any of them empty.
                SPSAttribute scalarGreaterEqual = new SPSAttribute (SecurityConstants.PLSCTypeRule.ScalarGreaterThanEqualId,
                    SecurityConstants.PLSCTypeRule.ScalarGreaterThanEqual, AttributeAllowNull.AllowNull,
                    AttributeType.IntType, 0,   AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);

                SPSAttribute scalarEqual = new SPSAttribute(SecurityConstants.PLSCTypeRule.ScalarEqualId, SecurityConstants.PLSCTypeRule.ScalarEqual,
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                
                SPSAttribute scalarLessEqual = new SPSAttribute(SecurityConstants.PLSCTypeRule.ScalarLessThanEqualId, SecurityConstants.PLSCTypeRule.ScalarLessThanEqual,
                    AttributeAllowNull.AllowNull, AttributeType.IntType, 0, AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);

                // Unlike the three int bounds, this scalar column holds a GUID.
                SPSAttribute scalar = new SPSAttribute(SecurityConstants.PLSCTypeRule.ScalarId, SecurityConstants.PLSCTypeRule.Scalar,
                    AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy,
                    InternalType.Internal, false);
                
                
                // All eight columns are attached before registration, so the rule table is created
                // complete.
                secTypeRule.AttributeCollection.AddOnlyToCollection(secTypeReadAttribute);
                secTypeRule.AttributeCollection.AddOnlyToCollection(secTypeWriteAttribute);
                secTypeRule.AttributeCollection.AddOnlyToCollection(secTypeInsertAttribute);
                secTypeRule.AttributeCollection.AddOnlyToCollection(secTypeDeleteAttribute);
                secTypeRule.AttributeCollection.AddOnlyToCollection(scalarGreaterEqual);
                secTypeRule.AttributeCollection.AddOnlyToCollection(scalarEqual);
                secTypeRule.AttributeCollection.AddOnlyToCollection(scalarLessEqual);
                secTypeRule.AttributeCollection.AddOnlyToCollection(scalar);

                secTypeRule.InternalProtectionLevel = ProtectionLevel.Internal;
                classBuilder.AddSPSClass (secTypeRule, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
                _schemaBuilder.Classes.AddOnlyToCollection (secTypeRule);

                // ZeroOrOneToMany link from the object type class to the rule class, tying each
                // rule to at most one type.
                SPSRelation typeRuleRel = new SPSRelation(SecurityConstants.PLSCTypeRule.DataTypeRelationId,
                    SecurityConstants.PLSCTypeRule.DataTypeRelationName, SecurityConstants.PLSCTypeRule.DefinedDataTypeRule, typeClass, SecurityConstants.PLSCTypeRule.Type, secTypeRule,
                    ObjectRelationType.ZeroOrOneToMany, InternalType.Internal);

                // Reuses the relation builder created for the type group relation.
                objRelBuilder.AddSPSRelation(typeRuleRel);
                _schemaBuilder.Relations.AddOnlyToCollection(typeRuleRel);

                
                // Attaches the rule class to the existing SPSSecurityTypeRole type both in the
                // schema (via the type builder) and in the builder's type collection.
                SchemaBuilderObjectType objTypeBuilder = new SchemaBuilderObjectType (classBuilder);
                // Looked up by name in the live schema; the type builder works with this
                // ObjectType, while the collection update below needs the matching SPSType.
                talnerex.SPS.DataLayer.Schema.Internal.ObjectType securityTypeRoleType = _schemaManager.ObjectTypes["SPSSecurityTypeRole"];
                talnerex.SPS.DataLayer.Schema.SPSType securityTypeRoleSPSType = _schemaBuilder.Types.FromName("SPSSecurityTypeRole");
                // ZeroOrMany makes the rule class optional and repeatable within the type;
                // on-demand loading is disabled.
                objTypeBuilder.AddSPSClassToType(secTypeRule, securityTypeRoleType, Schema.Cardinality.ZeroOrMany, OnDemandLoad.Disabled, ProtectionLevel.NotSet);
                // Keeps the builder's view of the type in step with the schema change just made.
                securityTypeRoleSPSType.ClassesOptionalMulti.AddOnlyToCollection(secTypeRule);


                //Table SecuritySchemaView
                SPSClass secSchemaViewClass = new SPSClass(SecurityConstants.SecuritySchemaViewClassId, SecurityConstants.SecuritySchemaViewClassName,
                    InternalType.Internal, ObjectClassType.CustomClass);

                // Despite its variable name, this is the mandatory Deny flag of the view class.
                SPSAttribute secSchemaViewsinglemainAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaViewAttributeIdDeny, SecurityConstants.SecuritySchemaViewAttributeNameDeny,
                   AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy, InternalType.Internal, true);

                // Despite its variable name, this is the mandatory view name column, up to 255
                // characters.
                SPSAttribute secSchemaViewsinglemultiAttribute = new SPSAttribute(SecurityConstants.SecuritySchemaViewAttributeIdViewName, SecurityConstants.SecuritySchemaViewAttributeNameViewName,
                  AttributeAllowNull.NotAllowNull, AttributeType.StringType, 255, AttributeProxyRole.ForProxy, InternalType.Internal, true);

                // Deny defaults to 0, so a view row that does not set it is not a denial.
                secSchemaViewsinglemainAttribute.DefaultValue = 0;
                
                // Both columns are attached before the view class is registered.
                secSchemaViewClass.AttributeCollection.AddOnlyToCollection(secSchemaViewsinglemainAttribute);
                secSchemaViewClass.AttributeCollection.AddOnlyToCollection(secSchemaViewsinglemultiAttribute);

                secSchemaViewClass.InternalProtectionLevel = ProtectionLevel.Internal;
                // The view class must be registered before the definition-to-view relation below
                // can refer to it.
                classBuilder.AddSPSClass (secSchemaViewClass, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
                _schemaBuilder.Classes.AddOnlyToCollection (secSchemaViewClass);

                //TableSchemaDefinition-SchemaView
                SchemaBuilderObjectRelation objRelationBuilder = new SchemaBuilderObjectRelation (classBuilder);
                // Many-to-many between schema definition rows and view rows, so a definition can
                // cover several views and a view can be shared.
                SPSRelation secSchemaDefinitionSchemaViewRel = new SPSRelation(SecurityConstants.SecuritySchemaRelationIdCover, SecurityConstants.SecuritySchemaRelationNameCover, 
                    SecurityConstants.SecuritySchemaRelationLeftName, secSchemaDefinitionClass, SecurityConstants.SecuritySchemaRelationRightName, secSchemaViewClass,
                    ObjectRelationType.ManyToMany, InternalType.Internal);

                // A separate relation builder is created here, though it wraps the same class
                // builder as the earlier one.
                objRelationBuilder.AddSPSRelation(secSchemaDefinitionSchemaViewRel);
                _schemaBuilder.Relations.AddOnlyToCollection(secSchemaDefinitionSchemaViewRel);


                //End Security-Tables
                _schemaManager.SecurityManager.ReadSecuritySchema (spsTransaction);
            }
        }

        /// <summary>
        /// Each instance gets its own SchemaBuilder over the manager, so changes collected by one
        /// instance are not seen in another instance's builder collections.
        /// </summary>
        internal SecuritySchemaBuilder(SchemaManager schemaManager, SPSTransaction transaction)
        {
            // The manager is stored as given; nothing here checks it for null.
            _schemaManager = schemaManager;
            // The builder is created from the same manager, so its collections start from that
            // manager's current schema.
            _schemaBuilder = new SchemaBuilder (schemaManager);
            // Stored for BuildNewSchema and SaveSecuritySchema; other members may be given a
            // transaction separately.
            _transaction = transaction;
        }

        /// <summary>
        /// Read through the manager each time, so it always reflects the schema the SecurityManager
        /// currently holds.
        /// </summary>
        SecuritySchema SecuritySchema
        {
            get { return _schemaManager.SecurityManager.SecuritySchema; }
        }

        /// <summary>
        /// Decides between keeping, adjusting or replacing the stored security schema, then saves
        /// it; the only path that skips the save is an exact match with the stored layout.
        /// </summary>
        void Build (Guid securityBaseClassId, List<Guid> securityAttributes)
        {
            // Runs before any change, so a wrong class, missing attribute or unsupported attribute
            // type throws and leaves the schema untouched.
            CheckValidityForSecurity (securityBaseClassId, securityAttributes);

            // An existing schema is compared first; with no schema the next branch is skipped and
            // a new one is built.
            if (SecuritySchema.Exists)
            {
                // An exact match returns without rebuilding or saving anything.
                if (IsSameSchema (securityBaseClassId, securityAttributes))
                {
                    return;
                }

                // A different base class goes to RemoveSchema; the same base class takes the
                // attribute-by-attribute path below.
                if (SecuritySchema.SecurityBaseClassId != securityBaseClassId)
                {
                    RemoveSchema ();

                }
                else
                {
                    //Remove unused
                    foreach (SecurityAttribute sa in SecuritySchema.SecurityAttributes)
                    {
                        // Stored attributes missing from the request are passed to
                        // RemoveAttributeFromSchema.
                        if (!securityAttributes.Contains (sa.AttributeId))
                        {
                            RemoveAttributeFromSchema (sa);
                        }
                    }

                    //Add new
                    foreach (Guid attId in securityAttributes)
                    {
                        // Requested attributes not yet stored are passed to AddAttributeToSchema.
                        if (!SecuritySchema.ContainsSecurityAttribute (attId))
                        {
                            AddAttributeToSchema (attId);
                        }
                    }
                }
            }

            // Checked again rather than using else, so a schema no longer present after the branch
            // above is also rebuilt here.
            if (!SecuritySchema.Exists)
            {
                BuildNewSchema (securityBaseClassId, securityAttributes);
            }

            // Writes the resulting SecuritySchema definition through the instance's transaction.
            SaveSecuritySchema();
        }



        /// <summary>
        /// When the ACL type exists, drops the ACE class, then the ACL class, then the ACL type
        /// itself, removing each from both the schema and the builder collections.
        /// </summary>
        internal void RemoveOldSchemaTables(SchemaBuilderObjectClass classBuilder)
        {
            // The ACL type is absent from the live schema, so there is nothing to drop.
            if (!this._schemaManager.ObjectTypes.Contains(AccessControlList.ACLTypeGuid))
            {
                return;
            }

            // The builder may still lack the type even when the manager has it; the null check
            // guards that case.
            SPSType spsType = this._schemaBuilder.Types[AccessControlList.ACLTypeGuid];
            if (spsType != null)
            {
                // ACE is removed first and taken out of both the optional-multi and
                // mandatory-multi class lists of the type, whichever it was in.
                SPSClass aceClass = this._schemaBuilder.Classes[AccessControlEntry.ACEClassGuid];
                if (aceClass != null)
                {
                    classBuilder.RemoveSPSClass(aceClass);
                    this._schemaBuilder.Classes.RemoveOnlyFromCollection(AccessControlEntry.ACEClassGuid);
                    spsType.ClassesOptionalMulti.RemoveOnlyFromCollection(aceClass.ID);
                    // Removing from a list that does not hold the class is relied on here to do no
                    // harm, since only one of the two is expected to contain it.
                    spsType.ClassesManadatoryMulti.RemoveOnlyFromCollection(aceClass.ID);
                }
                // ACL is then removed from the type's mandatory class list.
                SPSClass aclClass = this._schemaBuilder.Classes[AccessControlList.ACLClassGuid];
                if (aclClass != null)
                {
                    classBuilder.RemoveSPSClass(aclClass);
                    this._schemaBuilder.Classes.RemoveOnlyFromCollection(AccessControlList.ACLClassGuid);
                    spsType.ClassesManadatory.RemoveOnlyFromCollection(aclClass.ID);
                }

                // The type is removed last, after its classes are gone.
                SchemaBuilderObjectType objectTypeBuilder = new SchemaBuilderObjectType(classBuilder);
                objectTypeBuilder.RemoveSPSType(spsType);
                this._schemaBuilder.Types.RemoveOnlyFromCollection(AccessControlList.ACLTypeGuid);
            }
        }

        /// <summary>
        /// Persists the current SecuritySchema definition through the instance's transaction; the
        /// Build path above calls it after every non-matching run.
        /// </summary>
        internal void SaveSecuritySchema ()
        {
            // The writer gets the manager, the transaction and the schema object to write.
            SecuritySchemaWriter securitySchemaWriter = new SecuritySchemaWriter (_schemaManager, _transaction, SecuritySchema);
            securitySchemaWriter.SafeSchemaDefinition();
        }
        //build new schema
        void BuildNewSchema (Guid securityBaseClassId, IEnumerable<Guid> securityAttributeIds)
        {
            // One class builder is shared by every step below and committed once by
            // SaveChanges(true) at the end.
            SchemaBuilderObjectClass builderObjectClass = new SchemaBuilderObjectClass (_schemaManager, _transaction, this._schemaBuilder);

            // Clearing first means no attribute or table reference from a previous schema survives
            // into the new one.
            SecuritySchema.Clear();

            // Set before the attributes are added because later steps look up the base class
            // through this ID.
            SecuritySchema.SecurityBaseClassId = securityBaseClassId;

            foreach (Guid attributeId in securityAttributeIds)
            {
                // Every ID has already passed CheckValidityForSecurity, so the lookup is expected
                // to succeed.
                ObjectAttribute att = _schemaManager.ObjectAttributes[attributeId];
                SecurityAttribute sa = new SecurityAttribute (att, _schemaBuilder);
                // Entries are keyed by attribute ID, which ContainsSecurityAttribute later checks.
                SecuritySchema.AddSecurityAttribute (att.ID, sa);
            }

            //class for each dimension
            BuildDimensionClasses (builderObjectClass);

            // Must follow the dimension step: it finds structure dimension classes by their
            // prefixed name to add the Path column.
            ExtendSecuritySchema (builderObjectClass);

            // The attribute rule type is built only once; a later rebuild finds its class in the
            // builder and skips this.
            if(!_schemaBuilder.Classes.Contains(SecurityConstants.PLSCAttributeRuleClassBase.Id))
                BuildAttributeSecurityType(builderObjectClass);
            
            // Old ACL/ACE tables are dropped only after the new security objects exist.
            RemoveOldSchemaTables(builderObjectClass);

            // Triggers and then views are created from the completed SecuritySchema.
            CreateSecurityTrigger (builderObjectClass);

            CreateSecurityViews (builderObjectClass);

            // Commits every change collected on this class builder in one call.
            builderObjectClass.SaveChanges (true);
        }

        /// <summary>
        /// Creates the attribute rule class, its link to BasicSchemaAttributeClass, read and write
        /// many-to-many links to SPSSecurityClassRole, and a type grouping the rule class with the
        /// base class.
        /// </summary>
        internal void BuildAttributeSecurityType(SchemaBuilderObjectClass classBuilder)
        {
            // The base class is taken from the current SecuritySchema, so SecurityBaseClassId must
            // be set before this is called.
            SPSClass baseClass = _schemaBuilder.Classes[SecuritySchema.SecurityBaseClassId];
            SPSClass securityClassRole = _schemaBuilder.Classes.FromName("SPSSecurityClassRole");
            SPSClass basicSchemaAttributeClass = _schemaBuilder.Classes.FromName("BasicSchemaAttributeClass");
                
            SPSClass securityRuleForAttribute = new SPSClass(SecurityConstants.PLSCAttributeRuleClassBase.Id,
                "PLSCAttributeRuleClassBase", InternalType.Internal, ObjectClassType.CustomClass);
            securityRuleForAttribute.InternalProtectionLevel = ProtectionLevel.Internal;
            // Registered with a clustered primary key before any relation refers to it.
            classBuilder.AddSPSClass(securityRuleForAttribute, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
            this._schemaBuilder.Classes.AddOnlyToCollection(securityRuleForAttribute);


            //--------------------------
            SchemaBuilderObjectRelation objRelationBuilder = new SchemaBuilderObjectRelation(classBuilder);
            // OneToMany from BasicSchemaAttributeClass to the rule class, so each rule points to
            // one attribute.
            SPSRelation attRel = new SPSRelation(SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdRelationId,
                SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdRelationName,
                SecurityConstants.PLSCAttributeRuleClassBase.AttributeSecurityRuleName,
                basicSchemaAttributeClass,
                SecurityConstants.PLSCAttributeRuleClassBase.AttributeIdName,
                securityRuleForAttribute,
                ObjectRelationType.OneToMany, InternalType.Internal);
            // NoRelation applied to the schema relation before it is added; its exact effect is
            // decided by the relation builder.
            attRel.InternalDBRelation = DBRelation.NoRelation;
            objRelationBuilder.AddSPSRelation(attRel);


            // Many-to-many from the rule class to SPSSecurityClassRole for read access, stored in
            // a fixed link table name.
            SPSRelation readRel = new SPSRelation(SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeReadRelationId,
                SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeReadRelationName,
                SecurityConstants.PLSCAttributeRuleClassBase.Reader,
                securityRuleForAttribute,
                SecurityConstants.PLSCAttributeRuleClassBase.AttributeReadAccess,
                securityClassRole,
                ObjectRelationType.ManyToMany, InternalType.Internal);
            // An explicit table name is set before AddSPSRelation, so the relation is created
            // under that name.
            readRel.NMTableName = SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeReadRelationTableName;
            objRelationBuilder.AddSPSRelation(readRel);

            // Same shape as the read relation, with its own fixed table name, for write access.
            SPSRelation writeRel = new SPSRelation(SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeWriteRelationId,
                SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeWriteRelationName,
                SecurityConstants.PLSCAttributeRuleClassBase.Writer,
                securityRuleForAttribute,
                SecurityConstants.PLSCAttributeRuleClassBase.AttributeWriteAccess,
                securityClassRole,
                ObjectRelationType.ManyToMany, InternalType.Internal);
            writeRel.NMTableName = SecurityConstants.PLSCAttributeRuleClassBase.SecurityAttributeWriteRelationTableName;
            objRelationBuilder.AddSPSRelation(writeRel);




            // The three relations are added to the builder collections only after all three were
            // registered.
            _schemaBuilder.Relations.AddOnlyToCollection(attRel);
            _schemaBuilder.Relations.AddOnlyToCollection(readRel);
            _schemaBuilder.Relations.AddOnlyToCollection(writeRel);
            //--------------------------
            SPSType secRuleType = new SPSType(SecurityConstants.PLSCAttributeRuleTypeId, SecurityConstants.PLSCAttributeRuleTypeName, InternalType.Internal);
            // Both the rule class and the security base class become mandatory members of the new
            // type.
            secRuleType.ClassesManadatory.AddOnlyToCollection(securityRuleForAttribute);
            secRuleType.ClassesManadatory.AddOnlyToCollection(baseClass);

            SchemaBuilderObjectType builderObjectType = new SchemaBuilderObjectType(classBuilder);
            // The type gets its fixed ID from the constants; the second argument is a fresh
            // sequential GUID.
            builderObjectType.AddSPSType(secRuleType, SequentialGuid.NewSqlGuid());
            this._schemaBuilder.Types.AddOnlyToCollection(secRuleType);

            // Saves here without an argument; BuildNewSchema later calls SaveChanges(true) on the
            // same builder.
            classBuilder.SaveChanges();

        }


        /// <summary>
        /// Hands the whole SecuritySchema to SchemaBuilderDbSecurity, which creates the database
        /// views; it takes the more general schema class builder.
        /// </summary>
        internal void CreateSecurityViews (SchemaBuilderSchemaClass classBuilder)
        {
            // A new helper is made per call around the given builder.
            SchemaBuilderDbSecurity builderDbSecurity = new SchemaBuilderDbSecurity (classBuilder);
            builderDbSecurity.CreateSecurityViews (SecuritySchema);
        }

        /// <summary>
        /// Creates the database triggers for the current SecuritySchema through the given builder.
        /// </summary>
        internal void CreateSecurityTrigger (SchemaBuilderObjectClass classBuilder)
        {
            SchemaBuilderDbSecurity builderDbSecurity = new SchemaBuilderDbSecurity (classBuilder);
            builderDbSecurity.CreateSecurityTrigger (SecuritySchema);
        }

        /// <summary>
        /// Same wrapper as above, calling the update path of SchemaBuilderDbSecurity instead of
        /// creation.
        /// </summary>
        internal void UpdateSecurityTrigger (SchemaBuilderObjectClass classBuilder)
        {
            SchemaBuilderDbSecurity builderDbSecurity = new SchemaBuilderDbSecurity (classBuilder);
            builderDbSecurity.UpdateSecurityTrigger (SecuritySchema);
        }

        /// <summary>
        /// For each security attribute adds the base class column the security views and indexes
        /// use, adds Path to structure dimension classes, then rebuilds two unique indexes on the
        /// base class that include all those columns.
        /// </summary>
        internal void ExtendSecuritySchema (SchemaBuilderObjectClass classBuilder)
        {
            // With no schema there is nothing to extend.
            if (!this.SecuritySchema.Exists)
            {
                return;
            }

            // Every grouping column and both indexes below are placed on this class.
            SPSClass baseClass = this._schemaBuilder.Classes[SecuritySchema.SecurityBaseClassId];

            // Collects one column per security attribute: the attribute itself for int attributes,
            // otherwise its "Security-" grouping column.
            List<ObjectAttribute> indexAttributes = new List<ObjectAttribute>();

            foreach (SecurityAttribute securityAttribute in SecuritySchema.SecurityAttributes)
            {
                // Resolved through the live schema to get the name and value type.
                ObjectAttribute att = this._schemaManager.ObjectAttributes[securityAttribute.AttributeId];

                //Add only Structure references
                if (securityAttribute.IsStructure)
                {
                    // The dimension class exists only if BuildDimensionClasses made it for a
                    // structure attribute; otherwise the lookup gives null and nothing is added.
                    SPSClass rightClass = this._schemaBuilder.Classes.FromName(SecurityConstants.PLSCRuleDimensionPrefix + att.Name);
                    // The Path check makes repeated runs add the column only once.
                    if (rightClass != null && rightClass.AttributeCollection.FromName("Path") == null)
                    {
                        // Nullable short string sized by
                        // PathClassBuilder.StructureClassPathLength.
                        SPSAttribute pathAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Path", AttributeAllowNull.AllowNull, 
                            AttributeType.StringTypeShort, PathClassBuilder.StructureClassPathLength, 
                            AttributeProxyRole.ForProxy, InternalType.Internal, true);
                        // Marked read-only before being added to the class.
                        pathAttribute.ReadOnly = AttributeReadOnly.ReadOnly;
                        classBuilder.AddSPSAttributeToClass(pathAttribute, rightClass.SchemaObjectClass);
                        rightClass.AttributeCollection.AddOnlyToCollection(pathAttribute);

                    }
                }


                //------------------
                if (att.AttributeValueType != AttributeType.IntType)
                {
                    // Existing grouping columns are reused, so a second run neither duplicates nor
                    // replaces them.
                    SPSAttribute groupingAttribute = baseClass.AttributeCollection.FromName("Security-" + att.Name);

                    if (groupingAttribute == null)
                    {
                        // Example: an attribute named Region gets a nullable GUID column
                        // "Security-Region" on the base class.
                        groupingAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Security-" + att.Name,
                            AttributeAllowNull.AllowNull, AttributeType.GuidType, 0, AttributeProxyRole.ForProxy,
                            InternalType.Internal, true);
                        groupingAttribute.ReadOnly = AttributeReadOnly.ReadOnly;

                        // Added to the class in the schema first, then to the builder collection,
                        // as elsewhere.
                        classBuilder.AddSPSAttributeToClass(groupingAttribute, baseClass.SchemaObjectClass);

                        baseClass.AttributeCollection.AddOnlyToCollection(groupingAttribute);
                    }

                    // The schema attribute is collected, since the index step reads its ID.
                    indexAttributes.Add(groupingAttribute.SchemaObjectAttribute);
                }
                else
                {
                    // An int attribute lives on the base class already, so it is indexed as it
                    // stands.
                    indexAttributes.Add(att);
                }
            }

            //Index for TypeID,UsedInType

            SchemaBuilderDataIndex indexBuilder = new SchemaBuilderDataIndex (classBuilder);
            // Two key sets: [UsedInType] and [TypeID, UsedInType].
            SPSAttribute[][] indexAtts = new SPSAttribute[2][];
            indexAtts[0] = new SPSAttribute[]
            {
                baseClass.AttributeCollection.FromName("UsedInType")
            };
            indexAtts[1] = new SPSAttribute[]
            {
                baseClass.AttributeCollection.FromName("TypeID"),
                baseClass.AttributeCollection.FromName("UsedInType")
            };
            // For each key set, drops every index on its first column, then creates a fresh unique
            // index with all collected columns included.
            for (int i = 0; i < 2; i++)
            {
                //remove old index
                List<SchemaDataIndex> indexList = new List<SchemaDataIndex>(indexAtts[i][0].SchemaObjectAttribute.BelongsToIndex);
                // Iterates a list copied from the first key column's index memberships before
                // removing any of them.
                foreach (SchemaDataIndex schemaDataIndex in indexList)
                {
                    // Every index the first key column belongs to is removed, whether or not this
                    // method created it.
                    SPSIndex index = this._schemaBuilder.Index[schemaDataIndex.ID];
                    indexBuilder.RemoveSPSIndex(index);
                    this._schemaBuilder.Index.RemoveOnlyFromCollection(schemaDataIndex.ID);
                }

                // Name format puts the class first: for base class Document the two indexes are
                // IX_Document_UsedInType and IX_Document_TypeID.
                SPSIndex dataIndex = new SPSIndex(SequentialGuid.NewSqlGuid(), string.Format("IX_{1}_{0}", indexAtts[i][0].Name, baseClass.Name),
                    InternalType.Internal, AttributeIndexType.UniqueIndex);

                // The key columns are the whole array for this pass: one column on the first pass,
                // two on the second.
                dataIndex.Attributes = indexAtts[i];

                // Each collected security column is matched on the base class by ID and added as
                // an included column.
                foreach (ObjectAttribute indexAttribute in indexAttributes)
                {
                    dataIndex.IncludeAttributes.Add(baseClass.AttributeCollection[indexAttribute.ID]);
                }
                // The first index is keyed only on UsedInType, so TypeID is added as an included
                // column there; the second already has it as a key.
                if(i==0)
                    dataIndex.IncludeAttributes.Add(baseClass.AttributeCollection.FromName("TypeID"));

                // The index is registered and then added to the builder collection.
                indexBuilder.AddSPSIndex(dataIndex, false);
                this._schemaBuilder.Index.AddOnlyToCollection(dataIndex);
            }
        }

        /// <summary>
        /// For every non-int security attribute creates the structure it needs: a dimension class
        /// and one-to-many relation for structure attributes, otherwise a many-to-many relation to
        /// SPSSecurityClassRole; the resulting table name is stored on the security attribute.
        /// </summary>
        void BuildDimensionClasses (SchemaBuilderObjectClass classBuilder)
        {
            SchemaBuilderObjectType schemaBuilderObjectType = new SchemaBuilderObjectType (classBuilder);
            SchemaBuilderObjectRelation schemaBuilderSchemaRelation = new SchemaBuilderObjectRelation (classBuilder);

            // The same type is needed twice: as ObjectType for the type builder and as SPSType for
            // the builder collection.
            ObjectType securityTypeRoleType = this._schemaManager.ObjectTypes["SPSSecurityTypeRole"];

            SPSType securityTypeRoleSPSType = this._schemaBuilder.Types.FromName("SPSSecurityTypeRole");

            // Target of the many-to-many relation for non-structure attributes.
            SPSClass securityClassRoleSPSClass = this._schemaBuilder.Classes.FromName("SPSSecurityClassRole");
            
            // Int attributes are skipped here; they need no dimension structure.
            foreach (SecurityAttribute securityAttribute in SecuritySchema.SecurityAttributes)
            {
                ObjectAttribute att = this._schemaManager.ObjectAttributes[securityAttribute.AttributeId];

                //Only for PL-Class build a class or not for IntType
                if (att.AttributeValueType != AttributeType.IntType)
                {
                    // The class on the far side of the attribute's relation; every new relation
                    // below starts from it.
                    SPSClass linkedClass = this._schemaBuilder.Classes[att.RelationOtherSide.ID];
                    // Structure attributes get their own dimension class; others only get a link
                    // table to the class role.
                    if (securityAttribute.IsStructure)
                    {
                        // Named with the dimension prefix plus the attribute name;
                        // ExtendSecuritySchema relies on this name to find it again.
                        SPSClass dimensionClass = new SPSClass(SequentialGuid.NewSqlGuid(),
                            SecurityConstants.PLSCRuleDimensionPrefix + att.Name, InternalType.Internal,
                            ObjectClassType.CustomClass);

                        // Inherit is a mandatory bool defaulting to 1, so a new dimension row
                        // inherits unless told otherwise.
                        SPSAttribute inheritOrCoverAttribute = new SPSAttribute(SequentialGuid.NewSqlGuid(), "Inherit",
                            AttributeAllowNull.NotAllowNull, AttributeType.BoolType, 0, AttributeProxyRole.ForProxy,
                            InternalType.Internal, false);
                        inheritOrCoverAttribute.DefaultValue = 1;

                        dimensionClass.AttributeCollection.AddOnlyToCollection(inheritOrCoverAttribute);

                        dimensionClass.InternalProtectionLevel = ProtectionLevel.Internal;
                        // Registered before the relation so the relation can refer to it.
                        classBuilder.AddSPSClass (dimensionClass, Schema.Internal.PrimaryKeyIndex.PrimaryKeyClustered, true);
                        this._schemaBuilder.Classes.AddOnlyToCollection(dimensionClass);

							// OneToMany from the linked class to the dimension class, with the
							// attribute name as the dimension side's role name.
							SPSRelation relDimSec = new SPSRelation(SequentialGuid.NewSqlGuid(),
                            "Relation-Dimension-" + att.Name, "RuleDimension", linkedClass, att.Name, dimensionClass,
                            ObjectRelationType.OneToMany, InternalType.Internal);
                        schemaBuilderSchemaRelation.AddSPSRelation(relDimSec);
                        this._schemaBuilder.Relations.AddOnlyToCollection(relDimSec);

                        // Added to the SPSSecurityTypeRole type as ZeroOrMany with System
                        // protection, unlike the NotSet level used for the type rule class.
                        schemaBuilderObjectType.AddSPSClassToType(dimensionClass, securityTypeRoleType,
                            Schema.Cardinality.ZeroOrMany, OnDemandLoad.Disabled, ProtectionLevel.System);
                        securityTypeRoleSPSType.ClassesOptionalMulti.AddOnlyToCollection(dimensionClass);

                        // The first table name is read only after registration, when the schema
                        // object class exists.
                        securityAttribute.HierarchieDimensionTable = dimensionClass.SchemaObjectClass.FirstTable.Name;
                    }
                    else
                    {
                        // Example: attribute Region yields relation "Relation-Dimension-Region"
                        // with role "RegionRule" on the SPSSecurityClassRole side.
                        SPSRelation relDimSec = new SPSRelation(SequentialGuid.NewSqlGuid(),
                            "Relation-Dimension-" + att.Name, "RuleDimension", linkedClass,
                            att.Name + "Rule", securityClassRoleSPSClass, ObjectRelationType.ManyToMany, InternalType.Internal);
                        schemaBuilderSchemaRelation.AddSPSRelation(relDimSec);
                        this._schemaBuilder.Relations.AddOnlyToCollection(relDimSec);
                        // The link table name comes from the relation after it has been added.
                        securityAttribute.RelationDimensionTable = relDimSec.NMTableName;
                    }
                }
            }
        }


        private void AddAttributeToSchema(Guid securityAttribute)
        {
            throw new Exception("The method or operation is not implemented");
        }

        private void RemoveAttributeFromSchema(SecurityAttribute securityAttribute)
        {
            throw new Exception("The method or operation is not implemented");
        }

        private void RemoveSchema()
        {
            throw new Exception("The method or operation is not implemented");
        }

        
        //check wether the class and each attribute exists and whether
        //attributes are only PickList and Integer types
        private void CheckValidityForSecurity(Guid securityBaseClassId, List<Guid> securityAttributes)
        {
            // Existence is checked before GetClass so an unknown ID throws a defined engine error.
            if (!this._schemaManager.ContainsClass(securityBaseClassId))
            {
                // Uses a different error key from the name check in the public Build.
                throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "ClassNotExists", securityBaseClassId);
            }
            Schema.Internal.ObjectClass clazz = this._schemaManager.GetClass(securityBaseClassId);
            // Each requested ID must be an attribute of the base class itself; the first failure
            // throws.
            foreach (Guid id in securityAttributes)
            {
                if (!clazz.AttributeTable.Contains(id))
                {
                    throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "ClassHasNoAttribute", clazz.Name, id);
                }
                // The attribute is looked up by ID, matching the Contains check above.
                Schema.Internal.ObjectAttribute att = clazz.AttributeTable[id];

                //Test for PL-Security Attribute
                if (att.ImplementedRelation != null && att.RelationOtherSide.ClassType != Schema.ObjectClassType.PickupValueClass)
                {
                    // Relation attributes whose other side is not a pickup value class must be
                    // ZeroOrOneToMany or OneToMany; a many-to-many relation attribute throws.
                    if (att.ImplementedRelation.RelationClass != ObjectRelationType.ZeroOrOneToMany &&
                        att.ImplementedRelation.RelationClass != ObjectRelationType.OneToMany)
                    {
                        // One error key covers both kinds of wrong type.
                        throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "SecurityAttributeWrongType");
                    }
                }
                else //Test for Integer-Security Attribute
                {
                    // Reached for attributes without a relation and for relations to a pickup
                    // value class; both are accepted only with IntType.
                    if (att.AttributeValueType != AttributeType.IntType)
                    {
                        // Example: a plain string attribute, or a pickup value relation whose
                        // value type is not IntType, throws here.
                        throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "SecurityAttributeWrongType");
                    }
                }
            }
        }

        /// <summary>
        /// True only when the base class matches and the attribute lists agree in both directions;
        /// order and repeated IDs in the request do not affect the result.
        /// </summary>
        private bool IsSameSchema(Guid securityBaseClassId, List<Guid> securityAttributes)
        {
            // A different base class is never the same schema, whatever the attributes.
            if (securityBaseClassId != SecuritySchema.SecurityBaseClassId)
            {
                return false;
            }

            // Every requested ID must already be stored; the first miss returns false.
            foreach (Guid id in securityAttributes)
            {
                if (!this.SecuritySchema.ContainsSecurityAttribute(id)) return false;
            }
            // Every stored entry must also appear in the request, so an attribute dropped from the
            // request makes the schema differ.
            foreach (SecurityAttribute sa in this.SecuritySchema.SecurityAttributes)
            {
                if (!securityAttributes.Contains(sa.Id))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
