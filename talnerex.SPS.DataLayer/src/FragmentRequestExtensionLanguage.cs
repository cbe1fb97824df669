/*
 * Loads language-dependent attribute values from the class's language class in a separate fragment
 * request instead of resolving them inside the main query. As observer of the container's
 * expression table, it catches every language-dependent column added. It switches off that
 * column's inline resolving and adds the column to the language fragment, which selects Owner,
 * LCID, Outdated when present, and the collected attributes. At build time, the fragment's filter
 * ties Owner to the container's rows. That link is either an ID subquery that repeats the paging
 * and ordering of an Ordered extension, or the container's own filter. Unless all cultures are
 * requested, it also restricts LCID to the requested cultures. After loading, it finalizes the
 * fragment, adds the Owner relation when both tables exist, and runs the localizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using talnerex.SPS.DataLayer.Localization;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;
using AttributeType = talnerex.SPS.DataLayer.Query.AttributeType;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Adds the language extension.
    /// </summary>
    public class FragmentRequestExtensionLanguage : FragmentRequestExtension, IExpressionTableObserver
    {
        /// <summary>
        /// Null until the first language-dependent attribute arrives. Both AdditionalFragment and
        /// BuildAdditionalFragments depend on that null check.
        /// </summary>
        private FragmentRequestBase fragmentLanguage;
        private IDataDefinition languageClass;

        /// <summary>
        /// Holds boxed int LCIDs. Contains compares by value, so duplicates are detected.
        /// </summary>
        private readonly ArrayList requestedLcids;

        /// <summary>
        /// Holds the attribute names already in the fragment's column list, so an attribute added
        /// twice is selected once. The comparison is case-sensitive.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> addedColumns = new System.Collections.Generic.HashSet<string>();

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FragmentRequestExtensionLanguage"/> class.
        /// </summary>
        public FragmentRequestExtensionLanguage()
        {
            // Requests the UI culture, its parent and its grandparent, for example de-CH, de and
            // invariant. For a neutral culture the parent chain ends in the invariant culture, and
            // AddCultureRequest drops the repeated entry.
            this.requestedLcids = new ArrayList();
            this.AddCultureRequest(CultureInfo.CurrentUICulture);
            this.AddCultureRequest(CultureInfo.CurrentUICulture.Parent);
            this.AddCultureRequest(CultureInfo.CurrentUICulture.Parent.Parent);
            // By default the language rows are filtered to the requested LCIDs.
            this.GetAllCultures = false;
        }

        #endregion constructor

        #region public

        /// <summary>
        /// Gets or sets a value indicating whether build additional <c>FragmentRequest</c> for the language table.
        /// </summary>
        /// <value>
        /// <c>True</c> if the additional <c>FragmentRequest</c> for the language table is builded, otherwise <c>False</c>.
        /// </value>
        public bool GetAllCultures { get; set; }

        /// <summary>
        /// Adds the culture request.
        /// </summary>
        /// <param name="cultureInfo">The culture info.</param>
        public void AddCultureRequest(CultureInfo cultureInfo)
        {
            this.AddCultureRequest(cultureInfo.LCID);
        }

        /// <summary>
        /// Adds the culture request.
        /// </summary>
        /// <param name="lcid">The lcid.</param>
        public void AddCultureRequest(int lcid)
        {
            // Keeps insertion order, which becomes the order of the literals in the LCID IN list.
            if (this.requestedLcids.Contains(lcid) == false)
                this.requestedLcids.Add(lcid);
        }

        #endregion public

        #region internal

        /// <summary>
        /// Only the setter is overridden. Registering as observer here means columns added to the
        /// expression table before the container is assigned are never seen by OnAdd.
        /// </summary>
        internal override FragmentRequestBase Container
        {
            set
            {
                base.Container = value;
                this.Container.ExpressionTableObserver = this;
            }
        }

        internal override FragmentRequestBase AdditionalFragment
        {
            get
            {
                return this.fragmentLanguage;
            }
        }

        internal override bool BuildsAdditionalFragments
        {
            get { return true; }
        }

        /// <summary>
        /// Ignores attributes that are not language-dependent and attributes whose language class
        /// cannot be found. The first accepted attribute creates the fragment; later ones are
        /// appended to AdditionalColumns. Example: Title, then Description gives "Owner, LCID,
        /// Outdated, Title" followed by ", Description".
        /// </summary>
        private void AddLanguageAttribute(IAttribute languageAttribute)
        {
            if (languageAttribute == null || languageAttribute.LanguageDependent != LanguageDependent.Supported) return;

            this.languageClass = languageAttribute.SchemaManager.GetClass(languageAttribute.BelongsToSchemaObjectClass.LanguageClassID);
            if (this.languageClass == null) return;

            if (!this.addedColumns.Contains(languageAttribute.Name))
            {
                if (this.fragmentLanguage != null)
                {
                    this.fragmentLanguage.AdditionalColumns += ", " + languageAttribute.Name;
                }
                else
                {
                    string columnNames = "Owner, LCID, ";
                    // Outdated is only requested when the language class defines it.
                    if (this.languageClass.AttributeTable.Contains("Outdated"))
                    {
                        // "Outdated" existiert nicht für Security Classes, dann weglassen 
                        columnNames += " Outdated, ";
                    }

                    this.fragmentLanguage = new FragmentRequestBase(
                        this.languageClass.ID, 
                        ColumnSelectOption.Basic | ColumnSelectOption.List, 
                        columnNames + languageAttribute.Name);
                    this.fragmentLanguage.TableDepthForFragmentTable = 3;
                }

                this.addedColumns.Add(languageAttribute.Name);
            }
        }

        internal override void AddAdditionalPropertiesToExpressionQuery(ExpressionQuery fragmentExpressionQuery)
        {
            // ID is added both to the container's column table and to the query if missing, so the
            // main rows always carry their ID even when the caller did not ask for it.
            ObjectAttribute idAttribute = this.Container.ObjectClass.AttributeTable["ID"];
            if (this.Container.ColumnExpressionTable.Contains("ID") == false)
            {
                this.Container.ColumnExpressionTable.Add(AttributeExpression.BuildFromSchemaObjectAttribute(idAttribute));
            }

            if (fragmentExpressionQuery.ColumnExpressions.Contains("ID") == false)
            {
                fragmentExpressionQuery.ColumnExpressions.Add(AttributeExpression.BuildFromSchemaObjectAttribute(idAttribute));
            }

            base.AddAdditionalPropertiesToExpressionQuery(fragmentExpressionQuery);
        }

        /// <summary>
        /// Walks the whole extension chain and keeps the last Ordered extension found. With neither
        /// a container filter nor an Ordered extension, it returns null before the LCID filter is
        /// built, so the language fragment then runs without a where expression.
        /// </summary>
        private BaseExpression WhereExpression
        {
            get
            {
                FragmentRequestExtension tmpFragmentRequestExtension = this.Container.Extension;
                FragmentRequestExtensionOrdered orderedExtension = null;

                while (tmpFragmentRequestExtension != null)
                {
                    FragmentRequestExtensionOrdered tmpOrderedExtension = 
                        tmpFragmentRequestExtension as FragmentRequestExtensionOrdered;
                    if (tmpOrderedExtension != null) 
                        orderedExtension = tmpOrderedExtension;
                    tmpFragmentRequestExtension = tmpFragmentRequestExtension.SubExtension;
                }

                if (this.Container.WhereExpressionFinal == null && orderedExtension == null)
                    return null;

                BaseExpression resultExpression;

                // A subquery is used only when the Ordered extension limits the row count. A Count
                // of 0 or less, for example -1 for all rows, falls through to the plain Owner
                // filter.
                if (orderedExtension != null && orderedExtension.Count > 0)
                {
                    SubQueryFunctionOperatorExpression subQueryExpression =
                        new SubQueryFunctionOperatorExpression();

                    string tableAlias = "L-CI";

                    // The alias binds the subquery to the container class, so its where, order and
                    // range apply to the main rows and it returns their IDs.
                    subQueryExpression.SubQueryAliasTable.Add(tableAlias, this.Container.ObjectClass);

                    AttributeExpression tableHintExpression = 
                        new AttributeExpression(
                            this.Container.ClassName)
                            {
                                DataSetColumnName = tableAlias
                            };
                    subQueryExpression.Parameter.Add(tableHintExpression);

                    AttributeExpression tableSubQueryResult = 
                        new AttributeExpression(tableAlias) { 
                           IsClassExpressionInternal = true,
                            ChildExpression =
                                AttributeExpression.BuildFromSchemaObjectAttribute(
                                    this.Container.ObjectClass.AttributeTable["ID"]) };
                    subQueryExpression.Parameter.Add(tableSubQueryResult);

                    OrderByExpression orderExpression;
                    if (this.Container.WhereExpressionFinal != null)
                    {
                        AttributeExpression whereExpressionOuter = new AttributeExpression(tableAlias) { 
                           IsClassExpressionInternal = true,
                            ChildExpression = this.Container.WhereExpressionFinal.Clone() };
                        subQueryExpression.Parameter.Add(whereExpressionOuter);
                    }
                    else
                    {
                        // With no container filter, a constant 1 = 1 comparison fills the
                        // subquery's where slot.
                        subQueryExpression.Parameter.Add(
                            new BinaryOperatorExpression(
                                OperatorType.Compare, BinaryOperatorSubType.Equal)
                                {
                                    LeftExpression =
                                        new LiteralExpression(1, AttributeType.IntType),
                                    RightExpression =
                                        new LiteralExpression(1, AttributeType.IntType)
                                });
                    }

                    orderExpression = new OrderByExpression
                    {
                        SubQueryAliasTable = subQueryExpression.SubQueryAliasTable, 
                        Start = orderedExtension.Start,
                        Count = orderedExtension.Count
                    };

                    ColumnOrder columnOrder = null;

                    // OrderBy alternates a column name and a direction. Example: {"Name", "DESC",
                    // "ID", "ASC"} yields two ColumnOrder entries, Name DESC and ID ASC. A
                    // trailing column without a direction is never added.
                    foreach (string order in orderedExtension.OrderBy)
                    {
                        if (columnOrder == null)
                        {
                            BaseExpression columnExpression =
                                this.Container.ColumnExpressionTable[order];
                            AttributeExpression orderByExpression = new AttributeExpression(tableAlias)
                            {
                                IsClassExpressionInternal = true, 
                                ChildExpression = columnExpression.Clone(), 
                                SubQueryAliasTable = subQueryExpression.SubQueryAliasTable
                            };
                            columnOrder = new ColumnOrder();
                            columnOrder.BaseExpression = orderByExpression;
                        }
                        else
                        {
                            columnOrder.Order = order;
                            orderExpression.Columns.Add(columnOrder);
                            columnOrder = null;
                        }
                    }

                    subQueryExpression.Parameter.Add(orderExpression);

                    // Builds Owner IN (subquery), so only language rows of the selected page of
                    // main rows are loaded.
                    resultExpression = new FunctionOperatorExpression(InFunctionType.In);

                    resultExpression.Parameter.Add(
                        AttributeExpression.BuildFromSchemaObjectAttribute(
                            this.languageClass.AttributeTable["Owner"]));

                    resultExpression.Parameter.Add(subQueryExpression);
                }
                else
                {
                    // Without paging, Owner is filtered through the container's filter as a child
                    // expression. This filter is not cloned, unlike in the subquery branch.
                    resultExpression = new AttributeExpression(
                        "Owner",
                        AttributeType.GuidType)
                        {
                            ChildExpression = this.Container.WhereExpressionFinal
                        };
                }

                if (this.GetAllCultures)
                {
                    return resultExpression;
                }

                // Example: with de-CH as UI culture and no further requests, this adds LCID IN
                // (de-CH, de, invariant), combined by AND with the Owner filter.
                FunctionOperatorExpression lcidIn = new FunctionOperatorExpression(InFunctionType.In);

                lcidIn.Parameter.Add(
                    AttributeExpression.BuildFromSchemaObjectAttribute(
                        this.languageClass.AttributeTable["LCID"]));

                foreach (int lcid in this.requestedLcids)
                    lcidIn.Parameter.Add(new LiteralExpression(lcid, AttributeType.IntType));

                return BaseExpression.AndLogicalCombineExpressions(resultExpression, lcidIn);
            }
        }

        /// <summary>
        /// Does nothing extra before the base call while no language-dependent column has been
        /// seen. The where expression is computed here, at build time, so it reflects the
        /// container's final filter and Ordered extension.
        /// </summary>
        internal override void BuildAdditionalFragments(ISelectQueryBuilder selectQueryBuilder, CreateSqlQueryParameters createQueryParameters)
        {
            if (this.fragmentLanguage != null)
            {
                this.fragmentLanguage.Materializer = this.Container.Materializer;

                this.fragmentLanguage.WhereExpressionFinal = this.WhereExpression;
                this.fragmentLanguage.IsSecured = this.IsSecured;
                this.fragmentLanguage.IsTrivial = this.IsTrivial;

                this.fragmentLanguage.TableDepthForFragmentTable = 3;
                this.fragmentLanguage.RequestType = this.Container.RequestType;
                // The column table is set before PrepareSelectCommand, matching the order
                // FragmentRequestList uses for main requests.
                this.fragmentLanguage.SetColumnExpressionTable();
                this.fragmentLanguage.LockForUpdate = this.Container.LockForUpdate;

                this.fragmentLanguage.PrepareSelectCommand(ref selectQueryBuilder, createQueryParameters);
            }

            base.BuildAdditionalFragments(selectQueryBuilder, createQueryParameters);
        }

        internal override void FinalizeLoad()
        {
            // Die MDL Localization muss die Liste nicht mit Owner verknüpfen, bzw. bei Vorlagen ObjectType Cache Default
            // ist die Verknüpfung evtl falsch, da die richtige property im SchemaObject.DefinesProperty fehlt.
            // Die Owner-Relation üer den FragmentExtension vorher einzubauen ist auch nicht möglich, denn die Core und 
            // Apps sind solange im Metadatacache nicht fertig geladen.

            if (this.fragmentLanguage != null && this.fragmentLanguage.DataSet != null)
            {
                // The language fragment is finalized before the relation and localizer steps,
                // which read the container's DataSet.
                this.fragmentLanguage.FinalizeLoad();

                DataStructureHelper dataSet = new DataStructureHelper(this.fragmentLanguage.DataSet);

                // Die Tabelle könnte auch von vorher stammen (extension zweimal benutzt)
                if (this.OwnerAttribute != null && this.Container.DataSet.Tables.Contains(this.OwnerAttribute.RelationOtherSide.Name) &&
                    this.Container.DataSet.Tables.Contains(this.OwnerAttribute.BelongsToSchemaObjectClass.Name))
                {
                        ObjectBroker.AddRelationToDataset(this.Container.DataSet, this.OwnerAttribute);
                }

                // The localizer runs only for a non-invariant UI culture and only when rows are
                // filtered to the requested cultures.
                if (SPSDataEngine.Instance().IsInvariantCulture(CultureInfo.CurrentUICulture) == false && this.GetAllCultures == false)
                {
                    LocalizerFabric localizer = new LocalizerFabric(this.Container.DataSet);
                    localizer.GetLocalizer(this.Container.ObjectClass, null).FinalizeLoad();
                }
            }

            base.FinalizeLoad();
        }

        /// <summary>
        /// Null while no language class has been found yet, which makes FinalizeLoad skip the
        /// relation.
        /// </summary>
        private IAttribute OwnerAttribute
        {
            get
            {
                if (this.languageClass != null)
                {
                    return this.languageClass.AttributeTable["Owner"];
                }

                return null;
            }
        }

        #endregion internal

        /// <summary>
        /// Gets or sets a value indicating whether the language extension is trivial and does not
        /// affect the DataSet.
        /// </summary>
        /// <value>
        ///     <c>True</c> if the language extension is trivial.
        /// </value>
        public bool IsTrivial { get; set; }

        #region IExpressionTableObserver Members

        /// <summary>
        /// Only plain attribute expressions are handled: no child expression, a known attribute,
        /// and language dependency Supported. For those, the main query stops resolving the
        /// language itself, and the attribute is requested from the language class instead.
        /// </summary>
        void IExpressionTableObserver.OnAdd(BaseExpression expression, string key, int index)
        {
            AttributeExpression attributeExpression = expression as AttributeExpression;
            if (attributeExpression == null)
                return;

            if (attributeExpression.ChildExpression == null 
                && attributeExpression.ObjectAttribute != null 
                && attributeExpression.ObjectAttribute.LanguageDependent == LanguageDependent.Supported)
            {
                attributeExpression.InternalDoLanguageResolve = false;
                this.AddLanguageAttribute(attributeExpression.ObjectAttribute);
            }
        }

        /// <summary>
        /// Removing a column does not take it back out of the language fragment.
        /// </summary>
        void IExpressionTableObserver.OnRemove(BaseExpression expression, string key, int index)
        {
        }

        #endregion
    }
}
