/*
 * Maps one relation attribute of a staging import onto the production schema and turns it into
 * queued commands that reset, delete and insert relation values. The constructor looks up three
 * schema classes by names built from the prefix, class name and attribute name, and throws
 * SPSSchemaBuilderException if any of them is missing. The delete and insert entry points each
 * take a command queue, pass at most one new query command through AddToQueue and return what it
 * gives back, so callers must keep the returned value. The filters are built as path-expression
 * strings with StringBuilder, are switched on or off by the ignore flags of this relation, its
 * class container and its type container, and are limited to one page by @PagingStart and
 * @PagingEnd.
 */
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Works with two containers: the StagingClass passed as classContainer, and the base's
    /// Container. Their ignore flags are checked together with this relation's own flags.
    /// </summary>
    public class StagingRelation : StagingBase
    {
        private readonly string _className;
        private readonly string _attributeName;
        private readonly string _prefix;
        /// <summary>
        /// Staging class named prefix-className, which must carry an attribute named attributeName.
        /// </summary>
        private readonly ObjectClass _stagingBaseObjectClass;
        /// <summary>
        /// Attribute of that staging class; HasMetaInfoFlag looks up import flags by its ID.
        /// </summary>
        private readonly ObjectAttribute _stagingBaseObjectAttribute;
        /// <summary>
        /// Production attribute with the same name. Its IsVirtual flag, ImplementedRelation and
        /// other-side attribute decide which command Delete and Insert build.
        /// </summary>
        private readonly ObjectAttribute _productionObjectAttribute;
        /// <summary>
        /// Class-level container whose ProductionName and ignore flags go into the CR-based
        /// filters.
        /// </summary>
        private readonly StagingClass _classContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="StagingRelation" /> class.
        /// </summary>
        /// <param name="prefix">Prefix of the classes.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="classContainer">The class container.</param>
        /// <param name="container">The container.</param>
        /// <exception cref="SPSSchemaBuilderException">Thrown is something went wrong in the layout.</exception>
        internal StagingRelation(string prefix, string className, string attributeName, StagingClass classContainer,
            StagingType container)
            : base(prefix, container)
        {
            // Keeps the raw prefix, which the filters put into CR table names such as
            // prefix-Production-CR-name.
            _prefix = prefix;
            _className = className;
            _attributeName = attributeName;

            // Example: prefix "S", className "Person" and attributeName "Employer" give
            // "S-R-Person-Employer" here, then "S-Person" for the staging base class and plain
            // "Person" for the production class below.
            string stagingBaseObjectName = prefix + "-R-" + className + "-" + attributeName;
            if (SchemaManager.ContainsClass(stagingBaseObjectName))
            {
                // The relation class becomes the base's staging schema class, which
                // StagingObjectClass reads back as an ObjectClass.
                StagingSchemaPublicClass = SchemaManager.GetClass(stagingBaseObjectName);
            }
            else
            {
                throw new SPSSchemaBuilderException(typeof (StagingRelation),
                    "StagingRelationWithNameNotFound", stagingBaseObjectName);
            }

            // Second lookup: the staging base class must exist and must contain the attribute, or
            // construction stops with a separate message key for each case.
            if (SchemaManager.ContainsClass(prefix + "-" + _className))
            {
                _stagingBaseObjectClass = SchemaManager.GetClass(prefix + "-" + _className);

                if (_stagingBaseObjectClass.AttributeTable.Contains(_attributeName))
                {
                    _stagingBaseObjectAttribute = _stagingBaseObjectClass.AttributeTable[_attributeName];
                }
                else
                {
                    throw new SPSSchemaBuilderException(
                        typeof (StagingRelation), "StagingClassWithNameHasNoAttribute", prefix, _className,
                        _attributeName);
                }
            }
            else
            {
                throw new SPSSchemaBuilderException(typeof (StagingRelation), "StagingClassWithNameNotFound",
                    prefix, _className);
            }

            // Third lookup, against the class name with no prefix. The production attribute found
            // here is needed by every later command builder, so an instance cannot exist without
            // it.
            if (SchemaManager.ContainsClass(_className))
            {
                ProductionSchemaPublicClass = SchemaManager.GetClass(_className);

                if (ProductionObjectClass.AttributeTable.Contains(_attributeName))
                {
                    _productionObjectAttribute = ProductionObjectClass.AttributeTable[_attributeName];
                }
                else
                {
                    throw new SPSSchemaBuilderException(
                        typeof (StagingRelation), "ProductionClassWithNameHasNoAttribute", _className, _attributeName);
                }
            }
            else
            {
                throw new SPSSchemaBuilderException(typeof (StagingRelation), "ProductionClassWithNameNotFound",
                    _className);
            }

            _classContainer = classContainer;
        }

        /// <summary>
        /// Adds the reset and delete statements to the commit queue. This is for CR-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>The command queue.</returns>
        internal CommandBase DeleteCrBased(CommandBase commandQueue)
        {
            return Delete(commandQueue, false);
        }

        /// <summary>
        /// Adds the reset and delete statements to the commit queue. This is for Type-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>The command queue.</returns>
        internal CommandBase DeleteTypeBased(CommandBase commandQueue)
        {
            return Delete(commandQueue, true);
        }

        /// <summary>
        /// Adds the reset and delete statements to the commit queue. This is for both CR- and Type-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="typeBased">if set to <c>true</c> the deletion must apply to  type based relations. Otherwise false means for cr-based classes.</param>
        /// <returns>The command queue.</returns>
        private CommandBase Delete(CommandBase commandQueue, bool typeBased)
        {
            // Only virtual production attributes are handled; for a non-virtual attribute the
            // queue comes back unchanged.
            if (_productionObjectAttribute.IsVirtual)
            {
                var implementedRelation = _productionObjectAttribute.ImplementedRelation;
                // Many-to-many values are stored in a separate link class, so their rows are
                // deleted there. Other relations keep the value in a column on the other side,
                // which is set to null instead.
                if (implementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    var deleteCommand = new DeleteQueryCommand(
                        implementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID,
                        GetNmDeleteWhereExpression(typeBased),
                        SchemaManager);

                    commandQueue = AddToQueue(commandQueue, deleteCommand);
                }
                else
                {
                    // Sets the bracketed other-side relation column to null on the matching rows
                    // of the other side class, with UniqueError.Check passed to the command.
                    var updateCommand = new UpdateQueryCommand(_productionObjectAttribute.RelationOtherSide.ID,
                        "[" + _productionObjectAttribute.RelationAttributeOtherSide.Name + "]",
                        "null as value",
                        GetUpdateWhereExpression(typeBased),
                        UpdateQueryCommand.UniqueError.Check,
                        SchemaManager);

                    commandQueue = AddToQueue(commandQueue, updateCommand);
                }
            }

            return commandQueue;
        }

        /// <summary>
        /// Builds the filter for deleting link rows of a many-to-many relation as OR alternatives
        /// that navigate from the link row through the attribute named _attributeName to import CR
        /// rows. Doubled braces in the format strings come out as literal single braces such as
        /// {D1}, so only the numbered placeholders are filled in.
        /// </summary>
        private string GetNmDeleteWhereExpression(bool typeBased)
        {
            var whereExpression = new System.Text.StringBuilder();

            //delete all everything that should be deleted explicitely
            whereExpression.AppendFormat(
                " [{0}].={{D1}}{1}.={{D2}}[{2}-Production-CR-{3}][={{D3}}[Import-Action] = {4} AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]",
                _attributeName,
                ProductionTypeASQL,
                _prefix,
                Container.ProductionName,
                (int)ImportAction.Forget);

            // CR-based relations also drop link rows whose class-level CR is marked Forget; this
            // clause has no paging bounds.
            if (!typeBased)
            {
                whereExpression.AppendFormat(" OR [{0}].={{D1}}[{1}-Production-CR-{2}].={{D2}}[Import-Action] = {3}",
                    _attributeName, Prefix, _classContainer.ProductionName, (int)ImportAction.Forget);
            }

            // The reset alternative is added only when no level ignores updates. It needs the type
            // CR action to be Reset within the page and the relation CR, reached through the
            // other-side attribute, to be Forget.
            if (!IgnoreOnUpdate && !Container.IgnoreOnUpdate && !_classContainer.IgnoreOnUpdate)
            {
                whereExpression.AppendFormat(
                    " OR ([{0}].={{D1}}{1}.={{D2}}[{3}-Production-CR-{2}][={{D3}}[Import-Action] = {4}" +
                    " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd] AND\r\n" +
                    " [{5}].={{B1}}[{3}-Production-CR-{6}-{0}].={{B2}}[Import-Action] = {7}",
                    _attributeName,
                    ProductionTypeASQL,
                    Container.ProductionName,
                    _prefix,
                    (int)ImportAction.Reset,
                    _productionObjectAttribute.RelationAttributeOtherSide.Name,
                    _classContainer.ProductionName,
                    (int)ImportAction.Forget);

                // The two branches tie the relation CR back to the production row in different
                // ways. CR-based goes through Production and also needs the class-level Reset
                // action; type-based goes through the staging type context and the column from
                // GetProductionTypeToClassAttribute.
                if (!typeBased)
                {
                    whereExpression.AppendFormat(
                        " AND [{0}].={{B1}}[{1}-Production-CR-{3}-{2}].={{B2}}StagingDeletion.=" +
                        "[Staging-CR].=Production.=[{6}] = [{5}]",
                        _productionObjectAttribute.RelationAttributeOtherSide.Name,
                        _prefix,
                        _productionObjectAttribute.Name,
                        ProductionObjectClass.Name,
                        Container.ProductionName,
                        _productionObjectAttribute.Name,
                        _productionObjectAttribute.IDForVirtualRelation.Name);

                    whereExpression.AppendFormat(
                        " AND [{0}].={{D1}}[{2}-Production-CR-{1}].={{D2}}[Import-Action] = {3}",
                        _attributeName, _classContainer.ProductionName, _prefix,
                        (int)ImportAction.Reset);
                }
                else
                {
                    whereExpression.AppendFormat(
                        " AND [{0}].={{B1}}[{1}-Production-CR-{3}-{2}].={{B2}}StagingDeletion.={4}.=" +
                        "[Staging-CR].=Production.=[{7}].=[{6}] = [{5}]",
                        _productionObjectAttribute.RelationAttributeOtherSide.Name,
                        _prefix,
                        _productionObjectAttribute.Name,
                        ProductionObjectClass.Name,
                        StagingTypeASql,
                        _productionObjectAttribute.Name,
                        _productionObjectAttribute.IDForVirtualRelation.Name,
                        GetProductionTypeToClassAttribute(ProductionObjectClass.ID));
                }

                // Closes the parenthesis opened at the start of the reset alternative.
                whereExpression.Append(")");
            }

            return whereExpression.ToString();
        }

        /// <summary>
        /// Same layout as GetNmDeleteWhereExpression, but it selects rows of the other side class
        /// for the null update, so each path starts from the other-side relation attribute instead
        /// of _attributeName.
        /// </summary>
        private string GetUpdateWhereExpression(bool typeBased)
        {
            var whereExpression = new System.Text.StringBuilder();

            //delete all everything that should be deleted explicitely
            whereExpression.AppendFormat(
                " [{0}].={{D1}}{1}.={{D2}}[{3}-Production-CR-{2}][={{D3}}[Import-Action] = {4}" +
                " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd]",
                _productionObjectAttribute.RelationAttributeOtherSide.Name,
                ProductionTypeASQL,
                Container.ProductionName,
                _prefix,
                (int)ImportAction.Forget);

            // As in the many-to-many filter, the class-level Forget clause applies only to
            // CR-based relations and has no paging bounds.
            if (!typeBased)
            {
                whereExpression.AppendFormat(
                    " OR [{0}].={{D1}}[{2}-Production-CR-{1}].={{D2}}[Import-Action] = {3}",
                    _productionObjectAttribute.RelationAttributeOtherSide.Name,
                    _classContainer.ProductionName, _prefix, (int)ImportAction.Forget);
            }

            if (!IgnoreOnUpdate && !Container.IgnoreOnUpdate && !_classContainer.IgnoreOnUpdate)
            {
                // Unlike the many-to-many version, the relation CR here is named directly, without
                // first stepping through an attribute.
                whereExpression.AppendFormat(
                    " OR ([{0}].={{D1}}{1}.={{D2}}[{3}-Production-CR-{2}][={{D3}}[Import-Action] = {4} " +
                    " AND [Staging] > @PagingStart AND [Staging] <= @PagingEnd] AND\r\n" +
                    " [{3}-Production-CR-{5}-{6}].={{B2}}[Import-Action] = {7}",
                    _productionObjectAttribute.RelationAttributeOtherSide.Name,
                    ProductionTypeASQL,
                    Container.ProductionName,
                    _prefix,
                    (int)ImportAction.Reset,
                    _classContainer.ProductionName,
                    _productionObjectAttribute.Name,
                    (int)ImportAction.Forget);

                if (!typeBased)
                {
                    whereExpression.AppendFormat(
                        " AND [{1}-Production-CR-{3}-{2}].={{B2}}StagingDeletion.=[Staging-CR].=Production.=[{5}] = [{0}]",
                        _productionObjectAttribute.RelationAttributeOtherSide.Name,
                        _prefix,
                        _productionObjectAttribute.Name,
                        ProductionObjectClass.Name,
                        Container.ProductionName,
                        _productionObjectAttribute.IDForVirtualRelation.Name);

                    whereExpression.AppendFormat(
                        " AND [{0}].={{D1}}[{2}-Production-CR-{1}].={{D2}}[Import-Action] = {3}",
                        _productionObjectAttribute.RelationAttributeOtherSide.Name,
                        _classContainer.ProductionName,
                        _prefix, (int)ImportAction.Reset);
                }
                else
                {
                    // Type-based rows match when the production row, reached through the staging
                    // type context and then its Related<class name> attribute, has an
                    // IDForVirtualRelation value equal to the other-side attribute.
                    whereExpression.AppendFormat(
                        " AND [{1}-Production-CR-{3}-{2}].={{B2}}StagingDeletion.={4}.=" +
                        "[Staging-CR].=Production.=[Related{3}].=[{5}] = [{0}]",
                        _productionObjectAttribute.RelationAttributeOtherSide.Name, _prefix,
                        _productionObjectAttribute.Name,
                        ProductionObjectClass.Name, StagingTypeASql,
                        _productionObjectAttribute.IDForVirtualRelation.Name);
                }

                // Closes the parenthesis opened at the start of the reset alternative.
                whereExpression.Append(")");
            }

            return whereExpression.ToString();
        }

        /// <summary>
        /// Adds the insert statement to the commit queue. This is for CR-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>The command queue.</returns>
        internal CommandBase InsertCrBased(CommandBase commandQueue)
        {
            return Insert(commandQueue, false);
        }

        /// <summary>
        /// Adds the insert statement to the commit queue. This is for Type-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <returns>The command queue.</returns>
        internal CommandBase InsertTypeBased(CommandBase commandQueue)
        {
            return Insert(commandQueue, true);
        }

        /// <summary>
        /// Adds the insert statements to the commit queue. This is for both CR- and Type-based attributes.
        /// </summary>
        /// <param name="commandQueue">The command queue.</param>
        /// <param name="typeBased">if set to <c>true</c> the insertion must apply to  type based relations. Otherwise false means for cr-based classes.</param>
        /// <returns>The command queue.</returns>
        private CommandBase Insert(CommandBase commandQueue, bool typeBased)
        {
            // Nothing is queued here when both inserts and updates are ignored. Inserts are
            // ignored if this relation or the type container says so; updates are ignored if any
            // of the relation, class container or type container says so.
            if ((IgnoreOnInsert || Container.IgnoreOnInsert) &&
                (IgnoreOnUpdate || _classContainer.IgnoreOnUpdate || Container.IgnoreOnUpdate))
            {
                return commandQueue;
            }

            // As in Delete, only virtual production attributes produce a command.
            if (_productionObjectAttribute.IsVirtual)
            {
                var whereExpression = new System.Text.StringBuilder();
                // The filter starts at relation CR rows whose action is Update. The square bracket
                // opened before {R0} stays open until the paging constraint has been added.
                whereExpression.AppendFormat(
                    "[{0}-production-cr-{1}-{2}][={{R0}}[Import-Action] = {3}",
                    _prefix, ProductionObjectClass.Name, _productionObjectAttribute.Name,
                    (int)ImportAction.Update);

                // create the table that defines the valid combinations of actions
                var validcombinations = new[,]
                                            {
                                                { ImportAction.Insert, ImportAction.Insert, ImportAction.Insert },
                                                { ImportAction.Update, ImportAction.Insert, ImportAction.Update },
                                                { ImportAction.Update, ImportAction.Update, ImportAction.Update }
                                            };
                // Tracks whether the opening " AND (" has been written yet, so that later
                // alternatives are joined with OR.
                bool firstOne = true;

                // Each table row is (type action, class action, relation action): column 0 is
                // checked against the type container, column 1 against the class container and
                // column 2 against this relation. Example: if the class container ignores Insert,
                // rows 0 and 1 drop out and only the all-Update row remains, giving a single
                // alternative inside the parentheses.
                for (int i = 0; i < 3; i++)
                {
                    if (!HasIgnoreFlagFor(validcombinations[i, 2]) &&
                        !Container.HasIgnoreFlagFor(validcombinations[i, 0]) &&
                        !_classContainer.HasIgnoreFlagFor(validcombinations[i, 1]))
                    {
                        if (firstOne)
                        {
                            whereExpression.AppendFormat(" AND (");
                            firstOne = false;
                        }
                        else
                            whereExpression.AppendFormat(" OR ");

                        // Each alternative needs the type-level CR action, reached through the
                        // type cross reference joined on the staging number, to equal column 0.
                        whereExpression.AppendFormat(
                            " [staging].={{R1}}innerid.={{R2}}JOIN([{0}], L.[Expression-ObjectId]=R.Staging)" +
                            "[={{R4}}[Import-Action] = {1}]", Container.TypeCrossReference.Name,
                            (int)validcombinations[i, 0]);

                        // Only CR-based relations also need the class-level staging CR action to
                        // equal column 1; type-based relations test the type action alone.
                        if (!typeBased)
                        {
                            whereExpression.AppendFormat(
                                " AND [staging].={{R1}}innerid.={{R2}}[staging-cr].={{R3}}[Import-Action] = {0}",
                                (int)validcombinations[i, 1]);
                        }
                    }
                }

                // The "(" is opened only when the first allowed combination is found, so this
                // closes it only in that case. If every combination is ignored, nothing is
                // queued.
                if (firstOne)
                    return commandQueue;
                if (!firstOne)
                    whereExpression.Append(")");

                //constraint to one pagesize
                whereExpression.AppendFormat(
                    " AND [staging].={{R1}}innerid.={{R2}}JOIN([{0}], L.[Expression-ObjectId]=R.Staging)" +
                    "[={{R4}}[Staging] > @PagingStart AND [Staging] <= @PagingEnd]",
                    Container.TypeCrossReference.Name);

                // Closes the bracket opened after the relation CR table in the first format call.
                whereExpression.Append("]");


                // now build the relation expression
                var implementedRelation = _productionObjectAttribute.ImplementedRelation;
                // "MN" for many-to-many and "base" otherwise; this token is written into the
                // subquery ahead of its path into the relation CR.
                string innerType = "base";
                if (implementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                {
                    innerType = "MN";
                }

                string outerRelationExpression;
                // Both forms select the IDForVirtualRelation value of the production class row
                // that matches the import's new ID. Type-based matches on the production type
                // column through the type cross reference; CR-based matches on the row ID through
                // the class-level staging CR.
                if (typeBased)
                {
                    outerRelationExpression =
                        string.Format(
                            "SubQuery([{0}] as CL, CL.[{1}],\r\n" +
                            " CL.={2} = {6}.=[{4}-production-cr-{0}-{5}].={{R0}}staging.={{R1}}innerid.={{R2}}" +
                            "JOIN([{3}], L.[Expression-ObjectId]=R.Staging).={{R4}}[Import-newid])",
                            ProductionObjectClass.Name,
                            _productionObjectAttribute.IDForVirtualRelation.Name,
                            ProductionUsedInTypeColumnName,
                            Container.TypeCrossReference.Name,
                            _prefix,
                            _productionObjectAttribute.Name,
                            innerType);
                }
                else
                {
                    outerRelationExpression =
                        string.Format(
                            "SubQuery([{0}] as CL, CL.[{1}],\r\n" +
                            " CL.=ID = {5}.=[{3}-production-cr-{0}-{4}].={{R0}}staging.={{R1}}innerid.={{R2}}" +
                            "[staging-cr].={{R3}}[Import-newid])",
                            ProductionObjectClass.Name,
                            _productionObjectAttribute.IDForVirtualRelation.Name,
                            Container.ProductionName,
                            _prefix,
                            _productionObjectAttribute.Name,
                            innerType);
                }

                // Non-many-to-many values are updated in place in the other-side column, and only
                // when the filter finds the column different from the subquery value. That test
                // counts null on one side as a difference, which a plain <> would not, since <> is
                // not true when either side is NULL.
                if (implementedRelation.RelationClass != ObjectRelationType.ManyToMany)
                {
                    // update if the value changed

                    whereExpression.AppendFormat(
                        " AND ({0} <> {1} OR {0} IS NULL AND {1} IS NOT NULL OR {0} IS NOT NULL AND {1} IS NULL)",
                        "[" + _productionObjectAttribute.RelationAttributeOtherSide.Name + "]", outerRelationExpression);

                    // Writes the subquery result into the other-side column of each matching row.
                    var updateCommand =
                        new UpdateQueryCommand(
                            _productionObjectAttribute.RelationOtherSide.ID,
                            "[" + _productionObjectAttribute.RelationAttributeOtherSide.Name + "]",
                            outerRelationExpression + " as column",
                            whereExpression.ToString(),
                            UpdateQueryCommand.UniqueError.Check,
                            SchemaManager);

                    commandQueue = AddToQueue(commandQueue, updateCommand);
                }
                else
                {
                    // Inserts one link row for each matching other-side row MN, with a NEWID()
                    // key, MN.ID on the other-side attribute and the subquery value on this
                    // attribute. The NOT EXISTS subquery skips pairs already in the link class, so
                    // running it again does not duplicate links.
                    var insertCommand = new InsertQueryCommand(
                        implementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID,
                        "ID, [" + _productionObjectAttribute.RelationAttributeOtherSide.Name +
                        "],[" + _productionObjectAttribute.Name + "]",
                        _productionObjectAttribute.RelationAttributeOtherSide.BelongsToSchemaObjectClass.Name + " AS MN",
                        true,
                        "NEWID() as myID, MN.ID as LeftSide, " + outerRelationExpression + " as column",
                        string.Format(
                            "MN.{0} and not exists" +
                            "(SUBQUERY([{1}] as MNTest, MNTest.id, MNTest.[{2}] = MN.ID AND MNTest.[{3}] = {4}))",
                            whereExpression,
                            implementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.Name,
                            _productionObjectAttribute.RelationAttributeOtherSide.Name,
                            _productionObjectAttribute.Name, outerRelationExpression),
                        SchemaManager);

                    commandQueue = AddToQueue(commandQueue, insertCommand);
                }
            }

            return commandQueue;
        }

        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        /// <value>The name of the class.</value>
        public string ClassName
        {
            get { return _className; }
        }

        /// <summary>
        /// Gets the name of the production attribute.
        /// </summary>
        /// <value>The name of the production attribute.</value>
        public string AttributeName
        {
            get { return _attributeName; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is mandatory.
        /// </summary>
        /// <value><c>true</c> if this instance is mandatory; otherwise, <c>false</c>.</value>
        internal bool IsMandatory
        {
            get
            {
                // True only for one-to-many or one-to-one relations on a non-virtual attribute.
                // Example: a virtual OneToOne attribute gives false, and so does any ManyToMany
                // relation.
                return (_productionObjectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.OneToMany ||
                        _productionObjectAttribute.ImplementedRelation.RelationClass == ObjectRelationType.OneToOne) &&
                       !_productionObjectAttribute.IsVirtual;
            }
        }

        internal override bool HasMetaInfoFlag(ImportFlag flag, ImportFlagManager flagManager)
        {
            // Looks up the flag by the staging base attribute's ID; returns false when that
            // attribute is null.
            return _stagingBaseObjectAttribute != null && flagManager.AttributeHasFlag(_stagingBaseObjectAttribute.ID, flag);
        }

        private string StagingTypeASql
        {
            // For a staging object type named X this yields TypeContext([X]). Within this class it
            // is used only by the type-based branches of the two update and delete filters.
            get { return "TypeContext([" + Container.StagingObjectType.Name + "])"; }
        }

        internal ObjectAttribute StagingBaseObjectAttribute
        {
            get { return _stagingBaseObjectAttribute; }
        }

        internal ObjectClass StagingBaseObjectClass
        {
            get { return _stagingBaseObjectClass; }
        }

        internal ObjectClass StagingObjectClass
        {
            // The as cast gives null instead of throwing when the schema class is not an
            // ObjectClass.
            get { return StagingSchemaPublicClass as ObjectClass; }
        }

        internal ObjectClass ProductionObjectClass
        {
            // The same as cast, applied to the production schema class set in the constructor.
            get { return ProductionSchemaPublicClass as ObjectClass; }
        }

        internal ObjectAttribute ProductionObjectAttribute
        {
            get { return _productionObjectAttribute; }
        }
    }
}
