/*
 * Loads the stored security definition through the query layer into the DataSet of a new
 * SecuritySchema, then turns its rows into SecurityAttribute and SecurityView objects.
 * ReadSecuritySchema runs the steps in a fixed order: load the tables, stamp extended properties,
 * build attributes, build views, then link views to attributes through the N:M table of the cover
 * relation. The private helpers share the schema under construction through _result, so they are
 * only meaningful during a ReadSecuritySchema call. When the definition class is missing from the
 * schema, an empty SecuritySchema is returned.
 */
namespace talnerex.SPS.DataLayer.Security
{
    using System;
    using System.Data;

    using talnerex.SPS.DataLayer.Persistence;
    using talnerex.SPS.DataLayer.Query;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Transaction;

    internal class SecuritySchemaReader
    {
        private readonly SchemaManager _schemaManager;
        /// <summary>
        /// Replaced on every ReadSecuritySchema call; the helpers read and fill it.
        /// </summary>
        private SecuritySchema          _result;

        internal SecuritySchemaReader(SchemaManager schemaManager)
        {
            this._schemaManager = schemaManager;
        }

        internal SecuritySchema ReadSecuritySchema(SPSTransaction transaction)
        {
            this._result = new SecuritySchema(this._schemaManager);

            // Without the definition class there is nothing to load, and the caller gets an empty
            // schema rather than null.
            if (this._schemaManager.ContainsClass(SecurityConstants.SecuritySchemaDefinitionClassId) == false)
            {
                return this._result;
            }

            // Lese Schemadefinition in DataSet
            this.LoadSecurityDefinition(transaction);

            // Hinzufuegen von ExtendedProperties fuer die Definitionstabellen
            this.AddExtendedProperties();

            // Lese Attributdefinitionen in intern strukturierte Form
            foreach (DataRow schemaDefinitionRow in this._result.SecurityDataSet
                                                     .Tables[SecurityConstants.SecuritySchemaDefinitionClassName].Rows)
            {
                // The class ID is assigned once per row, so with several rows the value from the
                // last row remains.
                this._result.SecurityBaseClassId =
                    (Guid)schemaDefinitionRow[SecurityConstants.SecuritySchemaDefinitionAttributeNameClassId];

                // CreateAttribute throws when a row refers to attributes or dimension classes that
                // the schema lacks.
                SecurityAttribute securityAttribute = this.CreateAttribute(schemaDefinitionRow);

                this._result.AddSecurityAttribute(securityAttribute.AttributeId, securityAttribute);
            }

            // The view table exists only when LoadSecurityDefinition found the view class, so
            // without it neither views nor links are read.
            if (this._result.SecurityDataSet.Tables.Contains(SecurityConstants.SecuritySchemaViewClassName))
            {
                // Lese Sichtendefinitionen in intern strukturierte Form
                foreach (DataRow schemaViewRow in this._result.SecurityDataSet
                                                  .Tables[SecurityConstants.SecuritySchemaViewClassName].Rows)
                {
                    SecurityView securityView = this.CreateView(schemaViewRow);
                    this._result.SecurityViews.Add(securityView.Id, securityView);
                }

                // Verknüpfe Sichtdefinitionen mit Attributdefinitionen aus dem Schema
                ObjectClass nmClass = this._schemaManager.ObjectRelations[SecurityConstants.SecuritySchemaRelationIdCover].LeftNMAttribute.BelongsToSchemaObjectClass;
                foreach (DataRow nmRow in this._result.SecurityDataSet.Tables[nmClass.Name].Rows)
                {
                    // Must run after attributes and views are built, because it looks both up by
                    // ID.
                    this.ConnectViewAndAttribute(nmRow);
                }
            }

            return this._result;
        }

        private void ConnectViewAndAttribute(DataRow nmRow)
        {
            // The left column holds the ID of a definition row, the right column the ID of a view.
            var nmRowLeftObjectId = (Guid)nmRow[SecurityConstants.SecuritySchemaRelationLeftName];
            var nmRowRightObjectId = (Guid) nmRow[SecurityConstants.SecuritySchemaRelationRightName];

            // Finds the definition row by its ID and uses its attribute ID to fetch the
            // SecurityAttribute built earlier.
            DataRow definitionRow =
                this._result.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaDefinitionClassName].Rows.Find
                    (nmRowLeftObjectId);

            var attributeId =
                (Guid)definitionRow[SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeId];

            SecurityAttribute result = this._result.GetSecurityAttribute(attributeId);

            var view = this._result.SecurityViews[nmRowRightObjectId];

            // The view's dictionary is keyed by the schema attribute ID, not by the definition row
            // ID.
            view.CoversAttribute.Add(result.AttributeId, result);
        }

        private SecurityView CreateView(DataRow schemaViewRow)
        {
            var now = new SecurityView { Id = (Guid)schemaViewRow["ID"], Name = schemaViewRow[SecurityConstants.SecuritySchemaViewAttributeNameViewName] as string };

            // The Deny column is an int: 0 gives false and any other value gives true.
            if ((int)schemaViewRow[SecurityConstants.SecuritySchemaViewAttributeNameDeny] == 0)
            {
                now.Deny = false;
            }
            else
            {
                now.Deny = true;
            }

            return now;
        }

        private void AddExtendedProperties()
        {
            // Definition and view tables get TableDepth "0" and the N:M link table gets "1"; this
            // must run after loading, because Tables[...] needs the tables to exist.
            this._result.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaDefinitionClassName]
                .ExtendedProperties["TableDepth"] = "0";
            if (this._result.SecurityDataSet.Tables.Contains(SecurityConstants.SecuritySchemaViewClassName))
            {
                this._result.SecurityDataSet.Tables[SecurityConstants.SecuritySchemaViewClassName]
                    .ExtendedProperties["TableDepth"] = "0";
                var nmClass = this._schemaManager.ObjectRelations[SecurityConstants.SecuritySchemaRelationIdCover]
                            .LeftNMAttribute.BelongsToSchemaObjectClass;
                this._result.SecurityDataSet.Tables[nmClass.Name].ExtendedProperties["TableDepth"] =
                    "1";
            }
        }

        private void LoadSecurityDefinition(SPSTransaction transaction)
        {
            // One request list collects up to three fragments, which Load fetches together.
            var fragmentRequestList = new FragmentRequestList(this._schemaManager) { RequestType = RequestType.Internal };

            // Each column list is a comma-separated string starting with ID, and all three
            // fragments use the same flag settings.
            var securityDefinitionFragment = new FragmentRequestBase(this._schemaManager.GetClass(SecurityConstants.SecuritySchemaDefinitionClassId), ColumnSelectOption.List, "ID," +
                                                      SecurityConstants.SecuritySchemaDefinitionAttributeNameClassId + ","
                                                      + SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeType + ","
                                                      + SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeId + ","
                                                      + SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeHasStructure)
                                                { SuppressSecurityColumns = true, SuppressTypeIDHelperColumn = true, IsTrivial = true };

            fragmentRequestList.Add(securityDefinitionFragment);

            if (this._schemaManager.ContainsClass(SecurityConstants.SecuritySchemaViewClassId))
            {
                // Views and links are requested only when the view class exists, which is why
                // ReadSecuritySchema checks for the view table before using it.
                var securityViewFragment = new FragmentRequestBase(this._schemaManager.GetClass(SecurityConstants.SecuritySchemaViewClassId), ColumnSelectOption.List, "ID," +
                                               SecurityConstants.SecuritySchemaViewAttributeNameViewName + ","
                                               + SecurityConstants.SecuritySchemaViewAttributeNameDeny)
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    IsTrivial = true
                };

                fragmentRequestList.Add(securityViewFragment);

                var nmClass = this._schemaManager.ObjectRelations[SecurityConstants.SecuritySchemaRelationIdCover]
                            .LeftNMAttribute.BelongsToSchemaObjectClass;

                var securityViewNmFragment = new FragmentRequestBase(nmClass, ColumnSelectOption.List, "ID," +
                                                   SecurityConstants.SecuritySchemaRelationLeftName + ","
                                                   + SecurityConstants.SecuritySchemaRelationRightName)
                {
                    SuppressSecurityColumns = true,
                    SuppressTypeIDHelperColumn = true,
                    IsTrivial = true
                };

                fragmentRequestList.Add(securityViewNmFragment);
            }

            // DataSets und Tables anlgegen
            fragmentRequestList.IsSecured = IsSecured.Unsecured;
            // Loading into the result's own DataSet puts the tables where ReadSecuritySchema reads
            // them and where SecuritySchemaWriter later rewrites them; the list is marked
            // Unsecured before loading.
            fragmentRequestList.ListDataSet = this._result.SecurityDataSet;

            // Runs within the caller's transaction.
            fragmentRequestList.Load(transaction);
        }

        private SecurityAttribute CreateAttribute(DataRow schemaDefinitionRow)
        {
            var objectAttributeId =
                (Guid)schemaDefinitionRow[SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeId];

            // Throws AttributeNotFoundInSchema with the ID when the definition names an attribute
            // the schema lacks.
            if (this._schemaManager.ObjectAttributes.Contains(objectAttributeId) == false)
            {
                throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "AttributeNotFoundInSchema", objectAttributeId);
            }

            ObjectAttribute schemaAttribute = this._schemaManager.ObjectAttributes[objectAttributeId];
            // Id is the definition row's own ID, and Name comes from the schema attribute rather
            // than from the row.
            var result = new SecurityAttribute
                         {
                             Id = (Guid)schemaDefinitionRow["ID"],
                             AttributeId = objectAttributeId,
                             AttributeType =
                                 (Schema.AttributeType)
                                 schemaDefinitionRow[
                                     SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeType],
                             Name = schemaAttribute.Name
                         };

            // Only the value 1 selects the structure branch; 0 or any other value is treated as a
            // list dimension.
            if (
                (int)schemaDefinitionRow[
                    SecurityConstants.SecuritySchemaDefinitionAttributeNameAttributeHasStructure]
                == 1)
            {
                // StrukturDimension
                result.IsStructure = true;
                // The dimension class must be named PLSCRuleDimensionPrefix plus the attribute
                // name, and its first table becomes HierarchieDimensionTable.
                if (
                    !this._schemaManager.ContainsClass(SecurityConstants.PLSCRuleDimensionPrefix
                                                       + schemaAttribute.Name))
                {
                    throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "AttributeWithoutDimensionClass", new string[] { SecurityConstants.PLSCRuleDimensionPrefix + schemaAttribute.Name });
                }

                var dimensionSchemaClass =
                    this._schemaManager.GetClass(SecurityConstants.PLSCRuleDimensionPrefix + schemaAttribute.Name);

                result.HierarchieDimensionTable = dimensionSchemaClass.FirstTable.Name;
            }
            else
            {
                // ListenDimension
                result.IsStructure = false;
                // Int attributes need no dimension table and leave RelationDimensionTable unset.
                if (result.AttributeType == Schema.AttributeType.IntType)
                {
                    // ListenDimension Single
                }
                else
                {
                    // ListenDimension List

                    if (schemaAttribute.RelationOtherSide == null)
                    {
                        throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "AttributeNoRelationAttribute", new string[] { schemaAttribute.Name});
                    }

                    // Other attributes must be relation attributes; the related class is looked up
                    // by the other side's ID, and if it is null no table is set and no error is
                    // raised.
                    ObjectClass dimensionClass =
                        this._schemaManager.GetClass(schemaAttribute.RelationOtherSide.ID);

                    if (dimensionClass != null)
                    {
                        // The related class needs a "RuleDimension" attribute; the table storing
                        // the left N:M attribute of the relation it implements becomes
                        // RelationDimensionTable.
                        ObjectAttribute dimensionRelationAttribute =
                            dimensionClass.AttributeTable["RuleDimension"];

                        if (dimensionRelationAttribute == null)
                        {
                            throw new SPSDataEngineException(typeof(SecuritySchemaBuilder), "AttributeWithoutRuleDimension", new string[] { schemaAttribute.Name});
                        }

                        result.RelationDimensionTable =
                            dimensionRelationAttribute.ImplementedRelation.LeftNMAttribute
                                .StoredInSchemaDataAttribute.StoredInSchemaDataTable.Name;
                    }
                }
            }

            return result;
        }
    }
}
