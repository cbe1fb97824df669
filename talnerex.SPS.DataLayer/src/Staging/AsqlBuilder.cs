/*
 * Generates the ASQL text that copies one staging class into its production class during an
 * import: column lists for insert and update, the matching staging value expressions, and a change
 * condition for updates. A static factory chooses the builder from the production class type. The
 * builder snapshots the class's attributes, relations and the names of the used-in-type columns
 * when it is constructed. Each build method appends to StringBuilders owned by the caller, so the
 * caller fixes the order of calls and joins the pieces into the final statement. Subclasses only
 * swap the small path fragments that say where insert values are read from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// Builds the column lists and change conditions used to copy one staging class into its
    /// production class during import.
    /// </summary>
    internal class AsqlBuilder
    {
        /// <summary>
        /// Chooses the form of PathToStagingClass; the type-name factory overload always passes
        /// One.
        /// </summary>
        private readonly Cardinality _cardinality;
        private readonly string _prefix;
        /// <summary>
        /// Attributes and Relations are set once in the constructor and stay null when the
        /// parameterless constructor is used.
        /// </summary>
        protected IEnumerable<StagingAttribute> Attributes;
        protected IEnumerable<StagingRelation> Relations;
        private readonly ObjectClassType _classType;

        /// <summary>
        /// Column of the production type that points at this production class; it is used only in
        /// the cardinality One join.
        /// </summary>
        private readonly string _productionUsedInType;
        protected readonly StagingType Container;
        protected readonly string StagingUsedInType;
        protected readonly string StagingName;
        protected readonly string ProductionName;

        /// <summary>
        /// Rendered as a quoted literal into the TypeID column of common and type classes.
        /// </summary>
        private readonly Guid _productionTypeId;

        /// <summary>
        /// With cardinality One the staging class is reached through the type cross reference;
        /// otherwise it is reached through the class cross reference named from the prefix and
        /// production name.
        /// </summary>
        private string PathToStagingClass
        {
            get
            {
                // For example, with prefix P and production name Addr, a cardinality other than
                // One gives "[P-Production-CR-Addr].={B2}staging.={B3}". The {B2} and {B3} markers
                // reach the output unchanged, because this string is only ever passed as a format
                // argument and never used as a format string.
                return _cardinality == Cardinality.One ?
                    "JOIN([" + Container.TypeCrossReference.Name + "],L.[" + _productionUsedInType + "]=R.[Production])" +
                    ".={B2}JOIN([" + StagingName + "],L.[staging]=R.[" + StagingUsedInType + "])" +
                    ".={B3}" : "[" + _prefix + "-Production-CR-" + ProductionName + "].={B2}staging.={B3}";
            }
        }

        /// <summary>
        /// Simple custom type classes get a builder that reads insert values through the cross
        /// reference instead of the base record.
        /// </summary>
        public static AsqlBuilder GetColumnBuilder(
            StagingClass stagingClass,
            Cardinality cardinality,
            string prefix)
        {
            // Every class type except SimpleCustomTypeClass falls through to the plain builder
            // below.
            switch (stagingClass.ProductionObjectClass.ClassType)
            {
                case ObjectClassType.SimpleCustomTypeClass:
                    return new AsqlBuilderSimpleTypeClass(
                        stagingClass.Container,
                        stagingClass,
                        cardinality,
                        prefix);
            }

            return new AsqlBuilder(
                stagingClass.Container,
                stagingClass,
                cardinality,
                prefix);
        }

        public static AsqlBuilder GetColumnBuilder(
            StagingType stagingType,
            string stagingClassName,
            string prefix)
        {
            // Looks the class up by staging class name and returns the empty builder instead of
            // throwing when it is not found.
            if (stagingType.Classes.Contains(stagingClassName))
            {
                var stagingClass = stagingType.Classes[stagingClassName];
                return GetColumnBuilder(
                    stagingClass,
                    Cardinality.One,
                    prefix);
            }

            // Returns a builder that emits nothing when the type has no class of that name.
            return new AsqlBuilderType();
        }

        /// <summary>
        /// Leaves every field at its default value; only AsqlBuilderType uses it, and that class
        /// overrides every public build method, so none of the null fields are read.
        /// </summary>
        protected AsqlBuilder()
        {
        }

        /// <summary>
        /// Prefix put in front of staging column names in insert selects; empty means the columns
        /// are read directly.
        /// </summary>
        protected virtual string InsertSchemaPrefix
        {
            get { return ""; }
        }

        /// <summary>
        /// Side of the InnerID comparison in insert subqueries; the base builder compares with the
        /// base record's ID.
        /// </summary>
        protected virtual string BaseClassToStagingArea
        {
            get { return "base.ID"; }
        }

        /// <summary>
        /// Appended directly after RST.InnerID; empty in the base builder, so the subquery compares
        /// RST.InnerID itself.
        /// </summary>
        protected virtual string RelationToBase
        {
            get { return ""; }
        }

        protected AsqlBuilder(StagingType stagingType,
            StagingClass stagingClass,
            Cardinality cardinality,
            string prefix)
        {
            // These are snapshots taken at construction, so later schema changes do not reach an
            // existing builder.
            _cardinality = cardinality;
            _prefix = prefix;
            Container = stagingType;
            Attributes = stagingClass.Attributes;
            Relations = stagingClass.Relations;
            _classType = stagingClass.ProductionObjectClass.ClassType;

            StagingName = stagingClass.StagingObjectClass.Name;
            ProductionName = stagingClass.ProductionObjectClass.Name;
            _productionUsedInType = Container.ProductionObjectType.GetUsedInTypeColumnName(ProductionName);
            StagingUsedInType = Container.StagingObjectType.GetUsedInTypeColumnName(StagingName);
            _productionTypeId = Container.ProductionObjectType.ID;
        }

        /// <summary>
        /// Appends matching production columns, staging expressions aliased s1, s2, ... and a
        /// change condition; the three lists stay aligned by position.
        /// </summary>
        public virtual void BuildUpdateAttributesAsql(
            StringBuilder productionAttributes,
            StringBuilder stagingAttributes,
            StringBuilder attributeChangeCondition)
        {
            // A single counter runs across attributes and relations, so three attributes followed
            // by one relation give the aliases s1 to s4.
            var count = 1;
            foreach (var attribute in Attributes)
            {
                // Skipped items do not advance the counter, so the aliases stay contiguous.
                if (attribute.HasIgnoreFlagFor(ImportAction.Update)) continue;

                // TypeID of custom common and type classes is not copied from staging;
                // BuildCommonClassAsqlAttributes sets it from the production type.
                if ((_classType == ObjectClassType.CustomCommonClass ||
                    _classType == ObjectClassType.SimpleCustomCommonClass ||
                     _classType == ObjectClassType.SimpleCustomTypeClass) &&
                    string.Compare(attribute.ProductionName, "TypeID", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }

                var aliasProduction = $"[{attribute.ProductionName}]";
                // The separator comes before each column, so two columns give " [A], [B]", with no
                // comma at the start.
                productionAttributes.AppendFormat("{1} {0}", aliasProduction, count == 1 ? "" : ",");
                stagingAttributes.Append(count == 1 ? "" : ",");
                var sAsql = BuildUpdateStagingAttributeAsql(attribute);
                stagingAttributes.AppendFormat("{0} as s{1}", sAsql, count);
                // Null-aware inequality: a row counts as changed when values differ or exactly one
                // side is NULL, since a plain <> is not true when either side is NULL.
                attributeChangeCondition.AppendFormat(
                    "{0} {1} <> {2} OR {1} IS NULL AND {2} IS NOT NULL OR {1} IS NOT NULL AND {2} IS NULL",
                    count == 1 ? "" : " OR ",
                    aliasProduction,
                    sAsql);
                count++;
            }

            foreach (var relation in Relations)
            {
                if (relation.HasIgnoreFlagFor(ImportAction.Update)) continue;
                // Virtual relation attributes have no column of their own and are skipped.
                if (relation.ProductionObjectAttribute.IsVirtual) continue;

                var aliasProduction = "[" + relation.ProductionObjectAttribute.Name + "]";
                productionAttributes.AppendFormat("{1} {0}", aliasProduction, count == 1 ? "" : ",");
                stagingAttributes.Append(count == 1 ? "" : ",");
                var sAsql = BuildUpdateStagingAttributeRelationAsql(relation);
                stagingAttributes.AppendFormat("{0} as s{1}", sAsql, count);
                attributeChangeCondition.AppendFormat(
                    "{0} {1} <> {2} OR {1} IS NULL AND {2} IS NOT NULL OR {1} IS NOT NULL AND {2} IS NULL",
                    count == 1 ? "" : " OR ",
                    aliasProduction,
                    sAsql);
                count++;
            }
        }

        /// <summary>
        /// For inserts the lists start with a comma because they are appended after columns the
        /// caller has already written.
        /// </summary>
        public virtual void BuildAttributesAsql(
            StringBuilder productionAttributes,
            StringBuilder stagingAttributes,
            ImportAction importAction)
        {
            // The insert lists begin with a comma; for any other action the first item has no
            // comma and later items do.
            var count = 1;
            var comma = "";

            if (importAction == ImportAction.Insert)
                comma = ",";

            foreach (var attribute in Attributes)
            {
                if (attribute.HasIgnoreFlagFor(importAction)) continue;

                if ((_classType == ObjectClassType.CustomCommonClass ||
                    _classType == ObjectClassType.SimpleCustomCommonClass ||
                     _classType == ObjectClassType.SimpleCustomTypeClass) &&
                    string.Compare(attribute.ProductionName, "TypeID", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }

                productionAttributes.AppendFormat("{1} [{0}]", attribute.ProductionName, comma);
                stagingAttributes.Append(comma);
                // The value is read through InsertSchemaPrefix, so subclasses can point it at
                // another record without changing this loop.
                BuildInsertStagingAttributeAsql(stagingAttributes, attribute);
                stagingAttributes.AppendFormat(" as s{0}", count);
                comma = ",";
                count++;
            }

            foreach (var relation in Relations)
            {
                if (relation.HasIgnoreFlagFor(importAction)) continue;
                if (relation.ProductionObjectAttribute.IsVirtual) continue;

                // Relations write the production attribute name, not the staging name, into the
                // target column list.
                productionAttributes.AppendFormat("{1} [{0}]", relation.ProductionObjectAttribute.Name, comma);
                stagingAttributes.Append(comma);
                BuildInsertStagingAttributeRelationAsql(stagingAttributes, relation);
                stagingAttributes.AppendFormat(" as s{0}", count);
                comma = ",";
                count++;
            }
        }

        public virtual void BuildCommonClassAsqlAttributes(StringBuilder productionAttributes, StringBuilder stagingAttributes)
        {
            // Must cover the same three class types that the TypeID filters in both build methods
            // skip, or TypeID would be written twice or not at all.
            if (_classType == ObjectClassType.CustomCommonClass ||
                _classType == ObjectClassType.SimpleCustomCommonClass ||
                _classType == ObjectClassType.SimpleCustomTypeClass)
            {
                // Its staging value is always the production type id as a quoted literal.
                productionAttributes.AppendFormat(", {0}", "TypeID");
                // The alias p1 is separate from the s counter, so it cannot clash with the
                // attribute aliases.
                stagingAttributes.AppendFormat(", '{0}' as p1", _productionTypeId);
            }
        }

        private string BuildUpdateStagingAttributeAsql(StagingAttribute attribute)
        {
            // The expression starts with a space and joins the path to the staging column name.
            var value = " " + PathToStagingClass + "[" + attribute.StagingObjectAttribute.Name + "]";
            // When the production column does not allow null and has a default, a missing staging
            // value keeps the current production value.
            if (attribute.ProductionObjectAttribute.AllowNull == AttributeAllowNull.NotAllowNull &&
                attribute.ProductionObjectAttribute.DefaultValue != null)
            {
                // The fallback is the production column of the same name, which update statements
                // read from the row being changed.
                value = "COALESCE(" +
                        value +
                        ", [" + attribute.ProductionObjectAttribute.Name +
                        "])";
            }

            return value;
        }

        private void BuildInsertStagingAttributeAsql(
            StringBuilder stagingAttributes,
            StagingAttribute attribute)
        {
            // Without a default, the staging column is copied as it is and a NULL stays NULL.
            if (attribute.ProductionObjectAttribute.DefaultValue == null)
                stagingAttributes.AppendFormat("{0}[{1}]",
                    InsertSchemaPrefix,
                    attribute.StagingObjectAttribute.Name);
            else
                stagingAttributes.AppendFormat("ISNULL({0}[{1}],{2})",
                    InsertSchemaPrefix,
                    attribute.StagingObjectAttribute.Name,
                    GetDefaultValueAsql(attribute));
        }

        /// <summary>
        /// Renders the default as a literal. Strings double their quotes, so O'Neil becomes
        /// 'O''Neil'; numbers use invariant formatting, so 1.5 stays 1.5 whatever the culture.
        /// </summary>
        private static string GetDefaultValueAsql(StagingAttribute attribute)
        {
            string value;
            // The caller checks that DefaultValue is not null, so the ToString calls below always
            // have a value.
            switch (attribute.ProductionObjectAttribute.AttributeValueType)
            {
                case AttributeType.StringType:
                case AttributeType.GuidType:
                case AttributeType.TextType:
                case AttributeType.StringTypeShort:
                case AttributeType.CurrencyCode:
                    // Guid and currency-code defaults are quoted like strings.
                    value =
                        "'" +
                        attribute.ProductionObjectAttribute.DefaultValue.ToString().Replace("'", "''") +
                        "'";
                    break;
                case AttributeType.DateType:
                    // Unboxes the value, so the stored default must be a DateTime for this case.
                    var dt = (DateTime) attribute.ProductionObjectAttribute.DefaultValue;
                    // Dates are rendered as #yyyy-MM-dd HH:mm:ss#, for example #2020-01-31
                    // 13:05:00#.
                    value = dt.ToString("#yyyy-MM-dd HH:mm:ss#");
                    break;
                case AttributeType.FloatType:
                    // The cast unboxes, so the stored default must be a float; a default
                    // NumberFormatInfo writes the decimal separator as a period.
                    value = ((float) attribute.ProductionObjectAttribute.DefaultValue)
                        .ToString(new NumberFormatInfo());
                    break;
                case AttributeType.DecimalType:
                case AttributeType.Currency:
                    value = ((decimal) attribute.ProductionObjectAttribute.DefaultValue)
                        .ToString(new NumberFormatInfo());
                    break;
                default:
                    // Any other type is written with its own ToString, without quotes.
                    value = attribute.ProductionObjectAttribute.DefaultValue.ToString();
                    break;
            }

            return value;
        }

        /// <summary>
        /// For the related staging row, a Delete action clears the reference, an Insert action
        /// takes the linked production id, and any other action uses GetNoMatchRelationValue.
        /// </summary>
        private string BuildUpdateStagingAttributeRelationAsql(StagingRelation relation)
        {
            // Follows the path from the staging class to the related staging row's cross
            // reference, and on to the ID column of the relation's other side in production.
            var attrValue = PathToStagingClass +
                            "[" + relation.ProductionObjectAttribute.Name + "]" +
                            ".[staging-cr].[production].[" +
                            relation.ProductionObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.Name + "]";
            // Hierarchic Guid relations with a non-empty default get that default when the lookup
            // yields NULL.
            attrValue = EnsureHierarchicAttributeHasValue(relation, attrValue);
            // The action comes from the related staging row's cross reference; for example, an
            // action of Delete makes the reference NULL.
            var value = string.Format(
                @"
CASE {0}[{1}].[staging-cr].[Import-Action] 
WHEN {2} THEN NULL
WHEN {3} THEN {4}
ELSE {5} END",
                PathToStagingClass,
                relation.ProductionObjectAttribute.Name,
                (int) ImportAction.Delete,
                (int) ImportAction.Insert,
                attrValue,
                GetNoMatchRelationValue(relation));
            return value;
        }

        private void BuildInsertStagingAttributeRelationAsql(
            StringBuilder stagingAttributes,
            StagingRelation relation)
        {
            // Primary key relations never get a default, even when one is set.
            string defaultValue = null;
            if (relation.ProductionObjectAttribute.DefaultValue != null &&
                relation.ProductionObjectAttribute.PrimaryKey != AttributePrimaryKey.PrimaryKey)
            {
                if (relation.ProductionObjectAttribute.AttributeValueType == AttributeType.StringType ||
                    relation.ProductionObjectAttribute.AttributeValueType == AttributeType.StringTypeShort ||
                    relation.ProductionObjectAttribute.AttributeValueType == AttributeType.GuidType)
                {
                    // An empty Guid default counts as having no default.
                    if (relation.ProductionObjectAttribute.AttributeValueType != AttributeType.GuidType ||
                        relation.ProductionObjectAttribute.DefaultValue.ToString() !=
                        Guid.Empty.ToString())
                        defaultValue = "'" + relation.ProductionObjectAttribute.DefaultValue?.ToString() + "'";
                }
                else
                    defaultValue = relation.ProductionObjectAttribute.DefaultValue.ToString();
            }

            // Without a default the value comes only from a related staging row marked Insert;
            // otherwise that lookup falls back to the default.
            if (defaultValue == null)
                stagingAttributes.AppendFormat(@"SubQuery([{0}] as RST, RST.={{R0}}[staging-cr].={{R1}}production.={{R2}}[{1}],
 RST.InnerID{4} = {3} AND RST.={{R0}}[staging-cr].={{R1}}[Import-Action] = {2})",
                    relation.Name,
                    relation.ProductionObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.Name,
                    (int) ImportAction.Insert,
                    BaseClassToStagingArea,
                    RelationToBase);
            else
                if (relation.ProductionObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation
                    .AttributeValueType ==
                    AttributeType.GuidType && relation.ProductionObjectAttribute.AttributeValueType == AttributeType.GuidType)
                {
                    // When both sides are Guids, the subquery returns the production reference
                    // itself and not a named column, and the quoted default Guid fills in when no
                    // row is marked Insert. The doubled braces write {R0} and {R1} into the output
                    // literally.
                    stagingAttributes.AppendFormat(
                        @"Coalesce(SubQuery([{0}] as RST, RST.={{R0}}[staging-cr].={{R1}}production,
 RST.InnerID{4} = {3} AND RST.={{R0}}[staging-cr].={{R1}}[Import-Action] = {1}),{2})",
                        relation.Name,
                        (int) ImportAction.Insert,
                        defaultValue,
                        BaseClassToStagingArea,
                        RelationToBase);
                }
                else
                {
                    // Other types select the ID column of the other side, and the default is added
                    // unquoted unless it is a string or a Guid.
                    stagingAttributes.AppendFormat(@"Coalesce(SubQuery([{0}] as RST, RST.={{R0}}[staging-cr].={{R1}}production.={{R2}}[{1}],
 RST.InnerID{5} = {4} AND RST.={{R0}}[staging-cr].={{R1}}[Import-Action] = {2}),{3})",
                        relation.Name,
                        relation.ProductionObjectAttribute.RelationAttributeOtherSide.IDForVirtualRelation.Name,
                        (int) ImportAction.Insert,
                        defaultValue,
                        BaseClassToStagingArea,
                        RelationToBase);
                }
        }

        /// <summary>
        /// Used only on the Insert branch of the update CASE; the default is placed in quotes
        /// without escaping.
        /// </summary>
        private static string EnsureHierarchicAttributeHasValue(StagingRelation relation, string attrValue)
        {
            var prodAttribute = relation.ProductionObjectAttribute;
            if (IsHierarchicAttribute(prodAttribute) && IsGuidAttrWithDefaultValue(prodAttribute))
            {
                return $"COALESCE({attrValue},'{relation.ProductionObjectAttribute.DefaultValue}')";
            }

            return attrValue;
        }

        /// <summary>
        /// A column that does not allow null keeps its current value; security and hierarchic Guid
        /// relations with a default get the default only when they currently hold a value.
        /// </summary>
        private static string GetNoMatchRelationValue(StagingRelation relation)
        {
            var prodAttribute = relation.ProductionObjectAttribute;
            // AllowNull and any other non-AllowNull value lead here; the column keeps its own
            // current value.
            if (prodAttribute.AllowNull != AttributeAllowNull.AllowNull)
            {
                return "[" + relation.AttributeName + "]";
            }

            if ((IsSecurityRelationAttribute(relation) ||
                 IsHierarchicAttribute(prodAttribute)) && IsGuidAttrWithDefaultValue(prodAttribute))
            {
                // For example, a reference that is currently NULL stays NULL, and one that holds
                // any value is replaced by the default Guid.
                return
                    $"CASE WHEN [{relation.AttributeName}] IS NULL THEN NULL ELSE '{prodAttribute.DefaultValue}' END";
            }

            return "NULL";
        }

        private static bool IsGuidAttrWithDefaultValue(ObjectAttribute attribute)
        {
            // Compares string forms, so a default equal to Guid.Empty counts as no default.
            return attribute.AttributeValueType == AttributeType.GuidType 
                   && attribute.DefaultValue != null 
                   && (attribute.DefaultValue.ToString() != Guid.Empty.ToString());
        }

        private static bool IsHierarchicAttribute(ObjectAttribute attribute)
        {
            // A relation counts as hierarchic only when it implements a relation and is used in an
            // object tree structure.
            return attribute.ImplementedRelation != null 
                   && attribute.UsedInObjectTreeStructure != null;
        }

        private static bool IsSecurityRelationAttribute(StagingRelation relation)
        {
            // Returns false, without touching the schema, when there is no security manager or it
            // is not initialized.
            var securityManager = relation.SchemaManager.SecurityManager;

            return securityManager != null
                   && securityManager.IsSecurityInitialized
                   && relation.SchemaManager.SecurityManager.SecuritySchema
                       .ContainsSecurityAttribute(relation.ProductionObjectAttribute.ID);
        }
    }

    /// <summary>
    /// Builder that emits no columns, used when the staging type has no class of the requested
    /// name.
    /// </summary>
    internal class AsqlBuilderType : AsqlBuilder
    {
        /// <summary>
        /// Leaves the caller's builders unchanged, so the statement gets no extra columns.
        /// </summary>
        public override void BuildAttributesAsql(
            StringBuilder productionAttributes,
            StringBuilder stagingAttributes,
            ImportAction importAction)
        {
        }

        public override void BuildCommonClassAsqlAttributes(StringBuilder productionAttributes, StringBuilder stagingAttributes)
        {
        }

        public override void BuildUpdateAttributesAsql(
            StringBuilder productionAttributes,
            StringBuilder stagingAttributes,
            StringBuilder attributeChangeCondition)
        {
        }
    }

    /// <summary>
    /// Reads insert values through the related staging record of the cross reference instead of the
    /// base record.
    /// </summary>
    internal class AsqlBuilderSimpleTypeClass : AsqlBuilder
    {
        /// <summary>
        /// Adds no state; only the three path properties differ from the base builder.
        /// </summary>
        public AsqlBuilderSimpleTypeClass(
            StagingType stagingType,
            StagingClass stagingClass,
            Cardinality cardinality,
            string prefix)
            : base(stagingType,
                stagingClass,
                cardinality,
                prefix)
        {
        }

        protected override string InsertSchemaPrefix
        {
            // For example, StagingName Addr and staging column Street give the insert value
            // "CR.Staging.[RelatedAddr].[Street]".
            get { return "CR.Staging." + "[Related" + StagingName + "]."; }
        }

        protected override string RelationToBase
        {
            // Makes insert subqueries compare RST.InnerID.[used-in column] with CR.Staging, and
            // not RST.InnerID with base.ID.
            get { return ".[" + StagingUsedInType + "]"; }
        }

        protected override string BaseClassToStagingArea
        {
            get { return "CR.Staging"; }
        }
    }
}
