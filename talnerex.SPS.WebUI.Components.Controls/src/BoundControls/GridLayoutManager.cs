/*
 * Loads grid column layouts for schema classes and saved grid layouts, fills in default columns,
 * captions and relation display expressions, and keeps the results in caches. It also builds
 * keyword search filter clauses from those layouts. GetColumns first tries a process-wide cache
 * that is split by UI culture and keyed by a class ID or a layout ID. On a miss it reads the
 * database, enriches the rows through the schema attribute helpers and stores the result.
 * BuildKeywordLikeClause walks the resulting columns, resolves each column's type, calls a
 * type-specific builder and joins the parts with " or ". The shared entries never expire and are
 * not removable by the cache, so after a layout or schema change the DeleteCollInfoCash methods
 * must be called to drop them.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Caching;
    using log4net;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.DataLayer.Query;
    using talnerex.SPS.DataLayer.Schema;
    using talnerex.SPS.DataLayer.Transaction;
    using talnerex.SPS.Instrumentation;
    using talnerex.SPS.Security;
    using talnerex.SPS.Utility;
    using talnerex.SPS.WebUI.Components.Controls.Grids;
    using talnerex.SPS.WebUI.Components.Controls.Search;
    using talnerex.SPS.WebUI.Components.Logic;
    using talnerex.SPS.WebUI.Resources;
    using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
    using SessionManager = talnerex.SPS.Utility.SessionManager;

    /// <summary>
    /// All members are static and no instance state exists. The static caches reached through the
    /// nested managers and SessionManager are the only state shared between calls. LoadFragment is
    /// protected, so derived classes can reuse the query helper.
    /// </summary>
    public class GridLayoutManager
    {
        #region Static Variables, Properties

        /// <summary>
        /// Logger used when a column name in a saved layout cannot be resolved against the class
        /// schema; the column is then hidden instead of failing the whole layout.
        /// </summary>
        private static readonly ILog _log = LoggerManager.GetLogger();
        /// <summary>
        /// Session cache key for the map from class ID to its default layout ID and timestamp,
        /// filled and read by GetGridLayoutBaseIDDefaultByClassID.
        /// </summary>
        private const string _GUIDLAYOUTGC = "GC-PairsClassIDGLayoutID";
        /// <summary>
        /// Session cache key for the reverse map from layout base ID to class ID and timestamp.
        /// GetClassIDByGridLayoutBaseID reads it, and the default-layout lookup writes to it as a
        /// side effect.
        /// </summary>
        private const string _GUIDCLASSLAYOUTGC = "GC-PairsGLayoutIDClassID";
        /// <summary>
        /// Session cache key for the color pickup column name of each layout base. A stored "0"
        /// means the layout has no such column.
        /// </summary>
        private const string _PICKUPLAYOUTGC = "GC-PairsGLayoutIDPickupColumnName";
        /// <summary>
        /// Session cache key for the image pickup column name of each layout base, using the same
        /// "0" marker as the color pickup.
        /// </summary>
        private const string _PICKUPIMAGELAYOUTGC = "GC-PairsGLayoutIDImagePickupColumnName";
        /// <summary>
        /// Prefix of the culture-specific shared cache that holds GridLayoutInfo entries. Class IDs
        /// and layout IDs are both used as keys in this one collection.
        /// </summary>
        private const string _GRIDLAYOUTGC = "CG-GridLayoutClass";

        #endregion

        #region GridLayout methods

        /// <summary>
        /// Returns the content grid column sorting to create the data grid using the
        /// schema model for the given class ID.
        /// </summary>
        /// <param name="classID">The schema ID of the class for which to retrieve the data grid model</param>
        public static ContentGridColumnSorting GetColumns(Guid classID)
        {
            // The attribute collection is read once here and passed on, because the worker uses it
            // to create default columns and to resolve every column name.
            var schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(classID);

            // Delegates to the class-keyed overload, so the result is cached under the class ID
            // and not under any layout ID.
            return GetColumns(classID, schemaAttributes);
        }

        /// <summary>
        /// Returns the content grid column sorting using the class ID and the
        /// layout ID.
        /// </summary>
        /// <param name="classID">The schema ID of the class. </param>
        /// <param name="gridLayoutId">The ID of the grid layout. </param>
        public static ContentGridColumnSorting GetColumns(Guid classID, Guid gridLayoutId)
        {
            // The result of this path is cached under the layout ID, so the same class can have
            // several cached column sets, one per layout.
            var schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(classID);
            return GetColumns(classID, gridLayoutId, schemaAttributes);
        }

        /// <summary>
        /// Retrieves a grid layout by it's guid
        /// </summary>
        /// <param name="classID"> </param>
        /// <returns> </returns>
        public static ContentGridLayoutBase GetGridLayoutBaseByClassID(Guid classID)
        {
            ContentGridLayoutBase rtResult = null;
            // Looks only in the collection for the current UI culture, so a layout cached under
            // another culture counts as a miss here.
            var value = ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.GetValue(
                                    _GRIDLAYOUTGC, classID);
            if (value != null)
            {
                rtResult = value.ContentGridLayoutBase;
            }

            // A miss is served from the database but is not written back. Only the GetColumns
            // overloads store layout entries in the cache.
            if (rtResult == null)
            {
                using (DbConnect dbConnect = new DbConnect())
                {
                    rtResult = dbConnect.GetContentGridLayoutBaseByClassID(classID);
                }
            }
            return rtResult;
        }

        /// <summary>
        /// Retrieves a grid layout by it's guid
        /// </summary>
        /// <param name="gridLayoutID"> </param>
        /// <returns> </returns>
        public static ContentGridLayoutBase GetGridLayoutBaseByGridLayoutID(Guid gridLayoutID)
        {
            ContentGridLayoutBase rtResult = null;
            // Same lookup as the class-based variant. Since class IDs and layout IDs share one key
            // space, the ID kind is not checked.
            var value = ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.GetValue(
                    _GRIDLAYOUTGC, gridLayoutID);
            if (value != null)
                rtResult = value.ContentGridLayoutBase;


            // On a miss the layout base is read directly and not cached here.
            if (rtResult == null)
            {
                using (DbConnect dbConnect = new DbConnect())
                {
                    rtResult = dbConnect.GetContentGridLayoutBaseByGridLayoutID(gridLayoutID);
                }
            }

            return rtResult;
        }
        /// <summary>
        /// Class-level worker. It returns the cached sorting when one exists. Otherwise it loads
        /// the class's sorting and layout base, creates default columns when none are saved, fills
        /// widths, captions and relation expressions, and caches the enriched result under the
        /// class ID.
        /// </summary>
        public static ContentGridColumnSorting GetColumns(Guid classID, SPSReaderAttributeCollection schemaAttributes)
        {
            ContentGridColumnSorting contentGridColumnSorting = null;
            ContentGridLayoutBase contentGridLayoutBase = null;

            // The cached entry carries both the sorting and the layout base, so a hit avoids any
            // database access.
            var value = ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.GetValue(
                              _GRIDLAYOUTGC, classID);
            if (value != null)
            {
                contentGridColumnSorting = value.ContentGridColumnSorting;
                contentGridLayoutBase = value.ContentGridLayoutBase;
            }

            // Enrichment runs only after a fresh load. Objects taken from the cache were already
            // processed before they were stored.
            if (contentGridColumnSorting == null)
            {
                using (DbConnect dbConnect = new DbConnect())
                {
                    contentGridColumnSorting = dbConnect.GetContentGridColumnSortingByClassID(classID);
                    // A layout base already found in the cache is kept even when its sorting was
                    // missing, and only the missing part is read.
                    if (contentGridLayoutBase == null)
                        contentGridLayoutBase = dbConnect.GetContentGridLayoutBaseByClassID(classID);
                }

                // A saved layout with no column rows gets one default row per eligible schema
                // attribute, so a class without a stored layout still shows its attributes.
                if (contentGridColumnSorting != null &&
                    contentGridColumnSorting.ContentGridColumnPosition.Rows.Count == 0 &&
                    schemaAttributes.Count != 0)
                    LoadContentGridColumnSotingBySchemaAttr(contentGridColumnSorting, schemaAttributes);

                // Only a sorting with rows is enriched and cached. A sorting that stays empty is
                // loaded from the database again on every call.
                if (contentGridColumnSorting.ContentGridColumnPosition.Rows.Count > 0)
                {
                    foreach (ContentGridColumnSorting.ContentGridColumnPositionRow ccpr in contentGridColumnSorting.ContentGridColumnPosition.Rows)
                    {
                        // Rows saved without a width get the same 100px width that default rows
                        // receive.
                        if (ccpr.IsColumnWidthNull())
                            ccpr.ColumnWidth = "100px";

                        SPSAttributeInfo currentAttributeInfo = null;
                        try
                        {
                            // For an "=" expression this parses the expression and stores its info
                            // in the expression cache, which GetAttributeType later reads without
                            // parsing.
                            currentAttributeInfo = GetSPSAttributeInfo(classID, schemaAttributes, ccpr.InternalColumnName);
                        }
                        catch (Exception ex)
                        {
                            //no any metainfo or constants, nothing to do more. just skip if the attribute is wrong or not exists in class, make it non visible as a column.
                            ccpr.DisplayColumn = 0;
                            // An unresolvable column stays in the layout but has its display and
                            // keyword flags cleared. The null info then skips the remaining steps
                            // for that row.
                            ccpr.IsKeyword = 0;
                            _log.Warn(ex);
                        }
                        if (currentAttributeInfo == null)
                            continue;

                        SPSReaderAttribute currentAttrReaderAttribute = currentAttributeInfo.ReaderAttribute;
                        // A resolved info can still lack a reader attribute, for example a
                        // computed expression that ends in no schema attribute. Such rows keep
                        // their saved caption.
                        if (currentAttrReaderAttribute == null)
                            continue;
                        // The localized caption of the attribute is the preferred caption when the
                        // layout stores none.
                        string currentattrCultureInfo = currentAttrReaderAttribute.CultureInfo();
                        // A caption saved in the layout always wins. Only empty captions are
                        // filled, first from the localized text and otherwise from the attribute
                        // name.
                        if (string.IsNullOrEmpty(ccpr.DisplayColumnName))
                        {
                            if (string.IsNullOrEmpty(currentattrCultureInfo))
                                ccpr.DisplayColumnName = currentAttrReaderAttribute.Name;
                            else
                                ccpr.DisplayColumnName = currentattrCultureInfo;
                        }
                        // Relation attributes get a display expression of the form
                        // Name[expression]. Other attributes get null, which also clears any stale
                        // value on the row.
                        string displayExpression = GetRelationDisplayExpression(currentAttrReaderAttribute);
                        ccpr.RelationDisplayExpression = displayExpression;
                    }
                    // Stored under the class ID, so later calls for this class return this
                    // enriched object straight from the cache.
                    SetGridLayout(classID, new GridLayoutInfo(contentGridColumnSorting, contentGridLayoutBase));
                }
            }
            return contentGridColumnSorting;
        }

        /// <summary>
        /// Returns the content grid column sorting to create the data grid using the
        /// schema model for the given class ID.
        /// </summary>
        /// <param name="classID">The schema ID of the class for which to retrieve the data grid model</param>
        /// <param name="gridLayoutID">The ID of the layout to load. </param>
        /// <param name="schemaAttributes">The schema attributes. </param>
        public static ContentGridColumnSorting GetColumns(Guid classID, Guid gridLayoutID, SPSReaderAttributeCollection schemaAttributes)
        {
            // result receives a fresh database load, while contentGridColumnSorting receives a
            // cached one. The method returns whichever was filled.
            ContentGridColumnSorting result = null;
            ContentGridColumnSorting contentGridColumnSorting = null;
            ContentGridLayoutBase contentGridLayoutBase = null;

            // Keyed by the layout ID, unlike the class overload, which keys by class ID.
            var value = ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.GetValue(
                              _GRIDLAYOUTGC, gridLayoutID);
            if (value != null)
            {
                contentGridColumnSorting = value.ContentGridColumnSorting;
                contentGridLayoutBase = value.ContentGridLayoutBase;
            }

            if (contentGridColumnSorting == null)
            {
                using (DbConnect dbConnect = new DbConnect())
                {
                    // Column rows and the layout base are both read by layout ID. The class ID is
                    // used only to resolve the column names against the schema.
                    result = dbConnect.GetContentGridColumnSortingByGridLayoutID(gridLayoutID);
                    if (contentGridLayoutBase == null)
                        contentGridLayoutBase = dbConnect.GetContentGridLayoutBaseByGridLayoutID(gridLayoutID);
                }

                // A layout with no saved columns gets default columns from the class schema,
                // exactly as in the class-based overload.
                if (result != null && result.ContentGridColumnPosition.Rows.Count == 0 && schemaAttributes.Count != 0)
                    LoadContentGridColumnSotingBySchemaAttr(result, schemaAttributes);

                if (result.ContentGridColumnPosition.Rows.Count > 0)
                {
                    foreach (ContentGridColumnSorting.ContentGridColumnPositionRow ccpr in result.ContentGridColumnPosition.Rows)
                    {
                        if (ccpr.IsColumnWidthNull())
                            ccpr.ColumnWidth = "100px";

                        SPSAttributeInfo currentAttributeInfo = null;
                        try
                        {
                            currentAttributeInfo = GetSPSAttributeInfo(classID, schemaAttributes, ccpr.InternalColumnName);
                        }
                        catch (Exception ex)
                        {
                            //no any metainfo or constants, nothing to do more. just skip if the attribute is wrong or not exists in class, make it non visible as a column.
                            ccpr.DisplayColumn = 0;
                            ccpr.IsKeyword = 0;
                            _log.Warn(ex);
                        }
                        if (currentAttributeInfo == null)
                            continue;
                        SPSReaderAttribute currentAttrReaderAttribute = currentAttributeInfo.ReaderAttribute;
                        if (currentAttrReaderAttribute == null)
                            continue;

                        // The caption falls back first to the localized text, then to the row's
                        // own caption, which is empty inside this branch, and finally to the
                        // attribute name. The outcome matches the class overload.
                        if (string.IsNullOrEmpty(ccpr.DisplayColumnName))
                        {
                            object currentattrCultureInfo = currentAttrReaderAttribute.CultureInfo();
                            if (currentattrCultureInfo == null ||
                                currentattrCultureInfo.ToString() == string.Empty)
                            {
                                currentattrCultureInfo = ccpr.DisplayColumnName;
                                if (currentattrCultureInfo == null ||
                                    currentattrCultureInfo.ToString() == string.Empty)
                                {
                                    currentattrCultureInfo = currentAttrReaderAttribute.Name;
                                }
                            }

                            ccpr.DisplayColumnName = currentattrCultureInfo.ToString();
                        }
                        string displayExpression = GetRelationDisplayExpression(currentAttrReaderAttribute);
                        ccpr.RelationDisplayExpression = displayExpression;
                    }
                    // The enriched result is cached under the layout ID, so a hit returns it early
                    // through the else branch without any enrichment.
                    SetGridLayout(gridLayoutID, new GridLayoutInfo(result, contentGridLayoutBase));
                }
            }
            else
                return contentGridColumnSorting;
            return result;
        }

        /// <summary>
        /// Writes to the shared culture-specific collection. An entry is replaced only when the new
        /// value is not Equal to the stored one.
        /// </summary>
        public static void SetGridLayout(Guid gridLayoutID, GridLayoutInfo info)
        {
            ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.SetValue(
                _GRIDLAYOUTGC, gridLayoutID, info);
        }

        #endregion


        #region ClassSchema Reader method

        /// <summary>
        /// Returns the display expression of a relation attribute.
        /// </summary>
        /// <param name="schemaAttribute"></param>
        /// <returns></returns>
        public static string GetRelationDisplayExpression(SPSReaderAttribute schemaAttribute)
        {
            // Worked example: a Left-role relation attribute named Owner whose
            // DisplayExpressionLeft meta info is FullName returns "Owner[FullName]". Non-relation
            // attributes return null.
            string rtlst = null;

            // Only attributes that pass the role and relation-kind check get an expression; all
            // others return null at once.
            if (IsRelationAttribute(schemaAttribute))
            {
                if (schemaAttribute.RelationRole == AttributeRelationRole.Left)
                {
                    rtlst = schemaAttribute.GetRelationMetaInfo("DisplayExpressionLeft");
                }
                else if (schemaAttribute.RelationRole == AttributeRelationRole.Right)
                {
                    rtlst = schemaAttribute.GetRelationMetaInfo("DisplayExpressionRight");
                }
                else
                {
                    // A relation attribute whose role is neither Left nor Right stops with a
                    // localized error message that names the attribute.
                    throw new Exception(string.Format(GRM.GetString("ErrorMessage15"), schemaAttribute.Name));
                }

                // When the relation meta info is empty, the DisplayExpression meta info of the
                // referenced class is used instead.
                if (rtlst == null || rtlst == string.Empty)
                {
                    rtlst = SPSDataEngineSchemaReader.ClassGetMetaInfo(schemaAttribute.ReferencedClassName, "DisplayExpression");
                }
                if (rtlst != null && rtlst != string.Empty)
                {
                    // The expression is prefixed with the attribute name and wrapped in brackets,
                    // so it names a path through the relation. An empty expression stays null or
                    // empty.
                    rtlst = string.Format("{0}[{1}]", schemaAttribute.Name, rtlst);
                }
            }
            return rtlst;
        }


        /// <summary>
        /// Determines whether the attribute is a relation attribute with a display expression.
        /// </summary>
        /// <param name="schemaAttribute"></param>
        /// <returns></returns>
        public static bool IsRelationAttribute(SPSReaderAttribute schemaAttribute)
        {
            // Relation role and relation kind are the only inputs checked. Any non-None role with
            // OneToOne or OneToMany counts. A Right role with ManyToMany or ManyToOne also counts,
            // so a Left role on ManyToMany returns false.
            if ((schemaAttribute.RelationRole != AttributeRelationRole.None &&
                (schemaAttribute.RelationClass == ObjectRelationType.OneToOne ||
                schemaAttribute.RelationClass == ObjectRelationType.OneToMany)) ||
                (schemaAttribute.RelationRole == AttributeRelationRole.Right &&
                (schemaAttribute.RelationClass == ObjectRelationType.ManyToMany ||
                schemaAttribute.RelationClass == ObjectRelationType.ManyToOne)))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Attributes' related metods

        /// <summary>
        /// Resolves the schema attribute at the end of a column expression. The expression cache is
        /// tried first, then a fresh resolution that also refills the cache for "=" expressions.
        /// Returns null when nothing resolves.
        /// </summary>
        public static SPSReaderAttribute GetSchemaAttributeRelation(Guid objectID, string expresion)
        {

            SPSReaderAttribute schemaAttr;

            var value = ComplexExpressionSchemaAttributesCacheManager.GetSchemaAttribute(objectID, expresion);
            // The assignment inside the condition takes the reader attribute from a cache hit. A
            // hit without a reader attribute is treated as a miss.
            if (value == null || (schemaAttr = value.ReaderAttribute) == null)
            {
                // The attribute collection is read for the given object class, so the expression
                // is resolved in the scope of that class.
                value = GetSPSAttributeInfo(objectID, SPSDataEngineSchemaReader.ClassAttributeCollection(objectID), expresion);
                if (value == null) return null;
                return value.ReaderAttribute;
            }
            return schemaAttr;
        }

        /// <summary>
        /// Using metainfo to detrmine kind of expression or constant and its position in query if it is expression.
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="expresion"></param>
        /// <returns></returns>
        public static SPSAttributeInfo GetSchemaAttributeInfo(Guid classId, string expresion)
        {

            // Like GetSchemaAttributeRelation but returns the whole info. A computed expression
            // can come back with a null ReaderAttribute but with a type set.
            var result = ComplexExpressionSchemaAttributesCacheManager.GetSchemaAttribute(classId, expresion);
            if (result == null || result.ReaderAttribute == null)
            {
                result = GetSPSAttributeInfo(classId, SPSDataEngineSchemaReader.ClassAttributeCollection(classId), expresion);
            }
            return result;
        }



        public static AttributeType GetAttributeType(Guid objectID, string expresion)
        {
            // Reads only the expression cache and never parses. It gives Undefined until some
            // earlier call has stored info for this class and expression.
            SPSAttributeInfo param = ComplexExpressionSchemaAttributesCacheManager.GetSchemaAttribute(objectID, expresion);
            if (param == null)
            {
                return AttributeType.Undefined;
            }
            return param.AttributeType;
        }

        /// <summary>
        /// The method is transformation of data type from DataLayer.Query to DataLayer.Schema data type because expression parser used for query execution and not return schema type.
        /// Pay attention: data and time expression has no type, so return undefined type in this case.
        /// </summary>
        /// <param name="attributeType"></param>
        /// <returns></returns>
        public static AttributeType ConvertAttributeType(DataLayer.Query.AttributeType attributeType)
        {
            // Maps the parser's type enum to the schema enum case by case. For example Date
            // becomes DateTime and VarBinary becomes Binary. Any value not listed falls to
            // Undefined.
            switch (attributeType)
            {
                case DataLayer.Query.AttributeType.Undefined:
                    return AttributeType.Undefined;
                case DataLayer.Query.AttributeType.Guid:
                    return AttributeType.Guid;
                case DataLayer.Query.AttributeType.Int:
                    return AttributeType.Int;
                case DataLayer.Query.AttributeType.Date:
                    return AttributeType.DateTime;
                case DataLayer.Query.AttributeType.Long:
                    return AttributeType.Long;
                case DataLayer.Query.AttributeType.Single:
                    return AttributeType.Single;
                case DataLayer.Query.AttributeType.String:
                    return AttributeType.String;
                case DataLayer.Query.AttributeType.Timestamp:
                    return AttributeType.Timestamp;
                case DataLayer.Query.AttributeType.VarBinary:
                    return AttributeType.Binary;
                case DataLayer.Query.AttributeType.Blob:
                    return AttributeType.Blob;
                case DataLayer.Query.AttributeType.Bool:
                    return AttributeType.Bool;
                case DataLayer.Query.AttributeType.Decimal:
                    return AttributeType.Decimal;
                case DataLayer.Query.AttributeType.Xml:
                    return AttributeType.Xml;
                case DataLayer.Query.AttributeType.Time:
                    return AttributeType.Time;
                case DataLayer.Query.AttributeType.DateTimeOffset:
                    return AttributeType.DateTimeOffset;
                default:
                    return AttributeType.Undefined;
            }
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Returns the guid of the grid layout by the name of grid layout base
        /// </summary>
        /// <param name="gridLayoutBaseName">Name of gridLayoutBase</param>
        /// <param name="gridLayoutTimeStamp">Returns the timestamp/lastupdate of grid layout base object.</param>
        /// <returns>Returns only the first grid layout guid
        /// Returns Guid.Empty if the name is empty ("")
        /// Returns Guid.Empty if no grid layout base object is found with this name
        /// </returns>
        public static Guid GetGridLayoutIDFromName(string gridLayoutBaseName, ref string gridLayoutTimeStamp)
        {
            // Null or empty names return Guid.Empty without a query, and the timestamp is left as
            // passed.
            if (string.IsNullOrEmpty(gridLayoutBaseName))
                return Guid.Empty;


            Guid id = Guid.Empty;

            // Single quotes are doubled before the name goes into the filter, so a'b becomes Name
            // = 'a''b'. The empty third argument requests no extra columns.
            FragmentRequestList theRequest = LoadFragment(new RequestItem("SPSContentClassGridLayoutBase", string.Format("Name = '{0}'", gridLayoutBaseName.Replace("'", "''")), ""));

            // Only the first matching row is read. With duplicate names, which row comes first
            // depends on the query result order.
            if (theRequest.ListDataSet.Tables[0].Rows.Count > 0)
            {
                // The ID is converted through its string form, so any value whose text parses as a
                // GUID is accepted.
                if (!theRequest.ListDataSet.Tables[0].Rows[0].IsNull("ID"))
                    id = new Guid(String.Format("{0}", theRequest.ListDataSet.Tables[0].Rows[0]["ID"]));

                // The timestamp pattern is year/month/day, then T, then hour.minute.second, with
                // no zero padding. The same pattern is used by the other timestamp producers in
                // this class. A null LastUpdate leaves the caller's value untouched.
                if (!theRequest.ListDataSet.Tables[0].Rows[0].IsNull("LastUpdate"))
                    gridLayoutTimeStamp = ((DateTime)theRequest.ListDataSet.Tables[0].Rows[0]["LastUpdate"]).ToString("yyyy'/'M'/'d'T'H'.'m'.'s");
            }

            return id;
        }

        /// <summary>
        /// Returns the name of the grid layout base by its ID
        /// </summary>
        /// <param name="gridLayoutID">ID of gridLayoutBase</param>
        /// <returns>Returns the name of the grid layout base
        /// Returns string.Empty if the ID is empty or no grid layout base object is found with this ID
        /// </returns>
        public static string GetGridLayoutNameFromID(Guid gridLayoutID)
        {
            // The empty GUID is answered without a query.
            if (gridLayoutID == Guid.Empty)
                return string.Empty;

            // The GUID is written in its default hyphenated form inside quotes in the filter.
            FragmentRequestList theRequest = LoadFragment(new RequestItem("SPSContentClassGridLayoutBase", string.Format("ID = '{0}'", gridLayoutID), ""));
            if (theRequest.ListDataSet.Tables[0].Rows.Count > 0)
            {
                if (!theRequest.ListDataSet.Tables[0].Rows[0].IsNull("Name"))
                    return theRequest.ListDataSet.Tables[0].Rows[0]["Name"].ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the guid of the grid layout by the name of grid layout base
        /// </summary>
        /// <param name="gridLayoutBaseName">Name of gridLayoutBase</param>
        /// <returns></returns>
        public static Guid GetGridLayoutIDFromName(string gridLayoutBaseName)
        {
            // Convenience overload that discards the timestamp output.
            string notUsedTimestamp = String.Empty;
            return GetGridLayoutIDFromName(gridLayoutBaseName, ref notUsedTimestamp);
        }




        public static Guid GetClassIDByGridLayoutBaseID(Guid gridLayoutBaseID, ref String gridLayoutTimeStamp)
        {
            // Passes no transaction, so the lookup uses a normal load.
            return GetClassIDByGridLayoutBaseID(gridLayoutBaseID, null, ref gridLayoutTimeStamp);
        }

        public static Guid GetClassIDByGridLayoutBaseID(Guid gridLayoutBaseID)
        {
            // Resolves the class without a transaction and drops the timestamp.
            return GetClassIDByGridLayoutBaseID(gridLayoutBaseID, null);
        }

        public static Guid GetClassIDByGridLayoutBaseID(Guid gridLayoutBaseID, SPSTransaction transaction)
        {
            // Keeps the transaction but discards the timestamp through a local variable.
            string notUsedTimestamp = String.Empty;
            return GetClassIDByGridLayoutBaseID(gridLayoutBaseID, transaction, ref notUsedTimestamp);
        }

        /// <summary>
        /// Resolves the class that owns a layout base, first from the session reverse map and then
        /// from the database. The outcome is cached, including an empty result.
        /// </summary>
        public static Guid GetClassIDByGridLayoutBaseID(Guid gridLayoutBaseID, SPSTransaction transaction, ref String gridLayoutTimeStamp)
        {
            // The empty GUID is returned as it is, so callers can pass it through without a
            // special case.
            if (gridLayoutBaseID == Guid.Empty)
                return gridLayoutBaseID;


            // A cached entry is used only when it holds a non-empty class ID. A cached "not found"
            // is therefore queried again on the next call.
            GridClassShortInfo resultGUID = SessionManager.CacheManager<Dictionary<Guid, GridClassShortInfo>, Guid, GridClassShortInfo>.GetValue(_GUIDCLASSLAYOUTGC, gridLayoutBaseID);
            if (resultGUID != null)
            {
                var classId = resultGUID.ClassId;
                if (classId.HasValue && classId.Value != Guid.Empty)
                {
                    gridLayoutTimeStamp = resultGUID.TimeStamp;
                    return classId.Value;
                }
            }

            Guid result = Guid.Empty;

            // The query runs inside the given transaction when one is passed, otherwise through a
            // normal load.
            FragmentRequestList theRequest = LoadFragment(new RequestItem("SPSContentClassGridLayoutBase", string.Format("ID = '{0}'", gridLayoutBaseID), ""), transaction);
            if (theRequest.ListDataSet.Tables[0].Rows.Count > 0)
            {
                if (!theRequest.ListDataSet.Tables[0].Rows[0].IsNull("ClassSchemaID"))
                    result = new Guid(String.Format("{0}", theRequest.ListDataSet.Tables[0].Rows[0]["ClassSchemaID"]));

                // A fixed fallback date stands in when LastUpdate is null, so a row that is found
                // always produces a timestamp string.
                DateTime lastUpdate = new DateTime(2000, 1, 1);
                if (theRequest.ListDataSet.Tables[0].Rows[0]["LastUpdate"] != DBNull.Value)
                    lastUpdate = (DateTime)theRequest.ListDataSet.Tables[0].Rows[0]["LastUpdate"];

                // Same timestamp pattern as the name-based lookup, so values from both sources
                // have one format.
                gridLayoutTimeStamp = lastUpdate.ToString("yyyy'/'M'/'d'T'H'.'m'.'s");
            }

            // The stored entry is returned and its class ID unwrapped. When no row was found,
            // Guid.Empty is cached and returned, and the timestamp keeps the caller's value.
            return SessionManager.CacheManager<Dictionary<Guid, GridClassShortInfo>, Guid, GridClassShortInfo>.SetValue(_GUIDCLASSLAYOUTGC, gridLayoutBaseID, new GridClassShortInfo(result, gridLayoutTimeStamp)).ClassId.Value;
        }

        /// <summary>
        /// Finds the default layout base of a class and its timestamp, first from the session cache
        /// and otherwise from the latest default version. Both cache directions are filled, so a
        /// later class lookup by layout ID hits the reverse map.
        /// </summary>
        public static Guid GetGridLayoutBaseIDDefaultByClassID(Guid classID, ref String gridLayoutTimeStamp)
        {
            // The empty GUID short-circuits and returns itself.
            if (classID == Guid.Empty)
                return classID;

            // Only a hit with a non-empty layout ID is used. An empty cached ID goes on to the
            // database path.
            GridLayoutShortInfo resultGUID = SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.GetValue(_GUIDLAYOUTGC, classID);
            if (resultGUID != null && resultGUID.GridLayoutId != Guid.Empty)
            {
                gridLayoutTimeStamp = resultGUID.TimeStamp;
                // A cache hit still rewrites the reverse layout-to-class entry, which keeps it
                // present after that entry was deleted on its own.
                SessionManager.CacheManager<Dictionary<Guid, GridClassShortInfo>, Guid, GridClassShortInfo>.SetValue(_GUIDCLASSLAYOUTGC, resultGUID.GridLayoutId, new GridClassShortInfo(classID, gridLayoutTimeStamp));
                return resultGUID.GridLayoutId;
            }
            else
            {
                GridLayoutVersionHelper versionHelper = new GridLayoutVersionHelper(classID);
                // The version helper returns the rows of the class's default version. Only the
                // first row is used.
                DataTable dt = versionHelper.GetLatestIsDefaultVersion();
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (!dt.Rows[0].IsNull("ID"))
                    {

                        DateTime lastUpdate = new DateTime(2000, 1, 1);
                        if (dt.Rows[0]["LastUpdate"] != DBNull.Value)
                            lastUpdate = (DateTime)dt.Rows[0]["LastUpdate"];
                        // The ID passes through its string form into a Guid. LastUpdate falls back
                        // to the same fixed date as in the class lookup.
                        GridLayoutShortInfo value = new GridLayoutShortInfo(new Guid(String.Format("{0}", dt.Rows[0]["ID"])), lastUpdate.ToString("yyyy'/'M'/'d'T'H'.'m'.'s"));
                        gridLayoutTimeStamp = value.TimeStamp;
                        SessionManager.CacheManager<Dictionary<Guid, GridClassShortInfo>, Guid, GridClassShortInfo>.SetValue(_GUIDCLASSLAYOUTGC, value.GridLayoutId, new GridClassShortInfo(classID, gridLayoutTimeStamp));
                        // The class-to-layout entry is stored last and its layout ID is returned,
                        // so the result matches what later cache hits give.
                        return SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.SetValue(_GUIDLAYOUTGC, classID, value).GridLayoutId;
                    }
                }
                // When no default exists, nothing is cached, so the next call queries again.
                return Guid.Empty;
            }
        }

        public static Guid GetGridLayoutBaseIDDefaultByClassID(Guid classID)
        {
            // Convenience overload that discards the timestamp.
            string notUsedTimestamp = String.Empty;
            return GetGridLayoutBaseIDDefaultByClassID(classID, ref notUsedTimestamp);
        }

        /// <summary>
        /// Returns the ID of the first grid layout base with the same name as the given grid layout
        /// </summary>
        /// <param name="gridLayoutID"></param>
        /// <returns></returns>
        [Obsolete("Need to be refactored because there is no versions for grid layout anymore")]
        public static Guid? GetLatestVersionGridLayoutByID(Guid gridLayoutID)
        {
            // Looks up the layout's name with a separate query, then returns the first layout base
            // with that name. That can be the same ID that was passed in. An unknown ID yields an
            // empty name, so the second query filters on Name = ''.
            using (new SpsBizLogicSecurityContext())
            {
                FragmentRequestList theRequest = new FragmentRequestList();
                FragmentRequestBase request = new FragmentRequestBase("SPSContentClassGridLayoutBase", ColumnSelectOption.Named, "");
                // Quotes in the name are doubled before it is placed in the filter, as in the
                // name-based lookup.
                request.Where = string.Format("Name = '{0}'", GetGridLayoutNameFromID(gridLayoutID).Replace("'", "''"));
                theRequest.Add(request);
                theRequest.Load();


                if (theRequest.ListDataSet.Tables[0].Rows.Count > 0)
                {
                    if (!theRequest.ListDataSet.Tables[0].Rows[0].IsNull("ID"))
                    {
                        // Here the ID column is cast straight to Guid instead of being parsed from
                        // text as in the other lookups.
                        return (Guid)theRequest.ListDataSet.Tables[0].Rows[0]["ID"];
                    }
                }

                return null;
            }
        }

        public static string GetColorPickupByGridLayoutID(Guid gridLayoutBaseID)
        {
            // Color pickup column lookup, cached under its own session key.
            return GetAttributePickupByGridLayoutID(_PICKUPLAYOUTGC, gridLayoutBaseID, "UseColorPickup");
        }

        public static string GetImagePickupByGridLayoutID(Guid gridLayoutBaseID)
        {
            // Image pickup column lookup. It shares the helper and differs only in the cache key
            // and the flag column.
            return GetAttributePickupByGridLayoutID(_PICKUPIMAGELAYOUTGC, gridLayoutBaseID, "UseImagePickup");
        }

        /// <summary>
        /// Returns the internal column name of the first layout column that has the given flag set
        /// to 1, or an empty string. The result is cached per layout base, with "0" marking a
        /// layout that has no such column.
        /// </summary>
        private static string GetAttributePickupByGridLayoutID(string collectionKey, Guid gridLayoutBaseID, string attributeName)
        {
            // The empty layout ID never reaches the cache or the database.
            if (gridLayoutBaseID == Guid.Empty)
                return string.Empty;


            string resultString = SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.GetValue(collectionKey, gridLayoutBaseID);
            if (!string.IsNullOrEmpty(resultString))
            {
                // The "0" marker stands for a confirmed absence and is turned into an empty string
                // for callers.
                if (resultString != "0")
                    return resultString;
                else
                    return String.Empty;
            }
            else
            {
                using (new SpsBizLogicSecurityContext())
                {
                    FragmentRequestList theRequest = new FragmentRequestList();
                    // Sorting by ColumnPosition ascending makes the leftmost flagged column the
                    // one that is returned.
                    string[] sequence = new string[2] { "ColumnPosition", "ASC" };
                    // Sorted selection loads only the flag, the internal name and the position,
                    // with the flag column named by the caller.
                    FragmentRequestBase request = new FragmentRequestBase("SPSContentClassGridLayoutColumn", ColumnSelectOption.Sorted, String.Format("{0},InternalColumnName,ColumnPosition", attributeName));
                    // The filter reaches the parent layout base through the T(...) syntax and
                    // keeps only rows whose flag is 1.
                    request.Where = string.Format("T(SPSContentClassGridLayoutBase).ID = '{0}' and {1} = 1", gridLayoutBaseID, attributeName);
                    request.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sequence));

                    theRequest.Add(request);
                    theRequest.Load();

                    if (theRequest.ListDataSet.Tables["SPSContentClassGridLayoutColumn"].Rows.Count > 0)
                    {
                        foreach (DataRow dr in theRequest.ListDataSet.Tables["SPSContentClassGridLayoutColumn"].Rows)//is only one pickup column per grid layout base.
                        {
                            // The flag is checked again per row, so a null or non-1 value that
                            // passed the filter is skipped. The first qualifying row ends the loop
                            // and its name is cached.
                            if (dr[attributeName] != DBNull.Value && (int)dr[attributeName] == 1)
                            {
                                return SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.SetValue(collectionKey, gridLayoutBaseID, dr["InternalColumnName"].ToString());
                            }
                        }
                    }
                }
                // Caches the "0" marker and returns it. The first call without a pickup column
                // therefore returns "0", while later cached calls return an empty string.
                return SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.SetValue(collectionKey, gridLayoutBaseID, "0");
            }
        }

        #endregion


        /// <summary>
        /// Reports whether a column can be searched, together with its attribute info. Binary
        /// attributes are the only ones rejected. Expressions resolve through the expression cache,
        /// and plain names, with or without brackets, through the schema collection.
        /// </summary>
        public static SearchAttributeInfo IsExpressionEnableSearch(Guid objectClassID, string internalColumnName, SPSReaderAttributeCollection schemaAttributes)
        {
            if (internalColumnName.StartsWith("="))
            {
                SPSAttributeInfo currentAattributeInfo = GetSchemaAttributeInfo(objectClassID, internalColumnName);
                // An expression that ends in no schema attribute counts as searchable, and its
                // info still carries the computed type.
                if (currentAattributeInfo.ReaderAttribute == null)
                    return new SearchAttributeInfo(true, currentAattributeInfo);

                return new SearchAttributeInfo(CheckAttribute(currentAattributeInfo), currentAattributeInfo);
            }
            else if (schemaAttributes.Contains(CheckBracketExpression(internalColumnName)))
            {
                // Brackets are stripped before the lookup, so "[Price]" and "Price" find the same
                // attribute.
                SPSReaderAttribute attribute = schemaAttributes[CheckBracketExpression(internalColumnName)];
                return new SearchAttributeInfo(CheckAttribute(attribute), new SPSAttributeInfo(attribute.ID));
            }
            // Columns that are neither expressions nor schema attributes are not searchable and
            // carry no info.
            return new SearchAttributeInfo(false, null);
        }



        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="gridLayoutID">The grid layout ID.</param>
        /// <param name="searchKeyword">The search keyword.</param>
        /// <param name="AttributeDisplayExpr">The attribute display expr.</param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword, string AttributeDisplayExpr)
        {
            // Passes no scope list, so every layout column is a candidate.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, AttributeDisplayExpr, null);
        }

        /// <summary>
        /// builds the keyword like clause
        /// </summary>
        /// <param name="objectClassID"></param>
        /// <param name="gridLayoutID"></param>
        /// <param name="searchKeyword"></param>
        /// <param name="AttributeDisplayExpr"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword, string AttributeDisplayExpr, ref ComparerOperation operation)
        {
            // Forwards with no scope list and keeps the caller's operation by reference.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, AttributeDisplayExpr, null, ref operation);
        }

        /// <summary>
        /// builds the keyword like clause
        /// </summary>
        /// <param name="objectClassID"></param>
        /// <param name="gridLayoutID"></param>
        /// <param name="tabulatorID"></param>
        /// <param name="searchKeyword"></param>
        /// <param name="AttributeDisplayExpr"></param>
        /// <param name="operation"></param>
        /// <param name="allowedTypes"></param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, Guid tabulatorID, string searchKeyword,
            string AttributeDisplayExpr, ref ComparerOperation operation, string[] allowedTypes)
        {
            // Adds no scope list and forwards the tab ID and allowed types, which only the Int
            // pickup lookup uses.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, tabulatorID, searchKeyword, AttributeDisplayExpr, null,
                ref operation, allowedTypes);
        }

        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="gridLayoutID">The grid layout ID.</param>
        /// <param name="searchKeyword">The search keyword.</param>
        /// <param name="AttributeDisplayExpr">The attribute display expr.</param>
        /// <param name="scopeExpressions">The scope expressions.</param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword,
                                                    string AttributeDisplayExpr, List<string> scopeExpressions)
        {
            // The operation starts as Equal in a local variable, so any change made during the
            // build is not returned.
            ComparerOperation operation = ComparerOperation.Equal;

            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword,
                                          AttributeDisplayExpr, scopeExpressions, ref operation);
        }




        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="gridLayoutID">The grid layout ID.</param>
        /// <param name="searchKeyword">The search keyword.</param>
        /// <param name="attributeDisplayExpr">The attribute display expr.</param>
        /// <param name="scopeExpressions">The scope expressions.</param>
        /// <param name="sign">external property "operator" clause</param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword,
            string attributeDisplayExpr, List<string> scopeExpressions, ref ComparerOperation sign)
        {
            // Passes Guid.Empty as the tab ID, which reaches only the pickup table lookup.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, Guid.Empty, searchKeyword, attributeDisplayExpr, scopeExpressions, ref sign);
        }

        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, Guid tabulatorID, string searchKeyword,
            string attributeDisplayExpr, List<string> scopeExpressions, ref ComparerOperation sign, string[] allowedTypes = null)
        {
            // Builds an OR-joined filter over the layout's columns for one keyword, or over a
            // single column when attributeDisplayExpr names it. An empty keyword returns an empty
            // string, while a keyword that matches no column returns null.
            if (string.IsNullOrEmpty(searchKeyword))
                return string.Empty;

            // The original operation is saved because sign is narrowed per column and must be
            // restored for whole-grid searches before returning.
            ComparerOperation orgSign = sign;

            // A whole-grid search does not accept NotEqual and starts from Equal instead.
            if (string.IsNullOrEmpty(attributeDisplayExpr) && sign == ComparerOperation.NotEqual)
            {
                sign = ComparerOperation.Equal;
            }

            //not~ operation
            bool isKeyboardSearchNotLike = false;

            // A whole-grid NotLike is built as positive LIKE parts that are wrapped in one
            // not(...) at the end. The result excludes rows where any column matches, instead of
            // OR-ing negations that would match almost every row.
            if (string.IsNullOrEmpty(attributeDisplayExpr) && orgSign == ComparerOperation.NotLike)
            {
                isKeyboardSearchNotLike = true;
            }

            // Both patterns allow spaces around and inside the brackets and are case sensitive. "[
            // not null ]" matches the negative form and "[null]" the positive form.
            string isNullPatternNegative = @"^\s*\[{1}\s*not\s+null\s*\]{1}\s*$";
            string isNullPattern = @"^\s*\[{1}\s*null\s*\]{1}\s*$";

            string keywordLikeClause = null;
            bool isFirst = true;

            // Quotes are doubled once here, so every builder can place the keyword inside
            // single-quoted literals.
            searchKeyword = searchKeyword.Replace("'", "''");

            //retrieving information about current schemaattributes
            SPSReaderAttributeCollection schemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID);
            // A given layout ID selects that layout's columns; otherwise the class default columns
            // are used. Either call may load and cache them.
            ContentGridColumnSorting columnSorting = null;
            if (gridLayoutID != Guid.Empty)
                columnSorting = GetColumns(objectClassID, gridLayoutID, schemaAttributes);
            else
                columnSorting = GetColumns(objectClassID, schemaAttributes);

            // Each column adds at most one part to the clause. SetFirst puts "(" before the first
            // part and " or " before each later part.
            foreach (ContentGridColumnSorting.ContentGridColumnPositionRow column in columnSorting.ContentGridColumnPosition.Rows)
            {
                // For whole-grid searches the sign is reset on every column, so narrowing done for
                // one column does not reach the next.
                if (string.IsNullOrEmpty(attributeDisplayExpr))
                {
                    sign = orgSign;
                }

                // The scope list must contain the exact internal column name, including "=" or
                // brackets, for the column to take part.
                if (scopeExpressions != null && !scopeExpressions.Contains(column.InternalColumnName))
                    continue;

                bool isExpression = column.InternalColumnName.StartsWith("=");

                SPSReaderAttribute attribute = null;
                string attrName = String.Empty;

                if (isExpression)
                {
                    // Resolving the expression also fills the expression cache, which the type
                    // switch below reads through GetAttributeType.
                    attribute = GetSchemaAttributeRelation(objectClassID, column.InternalColumnName);
                    // For expressions the name is the expression text without the leading "=", and
                    // it is used as is in the filter.
                    attrName = column.InternalColumnName.Substring(1);
                }
                else
                {
                    // The lookup strips brackets while attrName keeps the original form. attrName
                    // stays empty when the attribute is unknown.
                    attribute = schemaAttributes[CheckBracketExpression(column.InternalColumnName)];
                    if (attribute != null && column.InternalColumnName != null) attrName = column.InternalColumnName;
                }

                // COALESCE, SUBQUERY and CASE expressions, and expressions that end in no schema
                // attribute, are filtered by the expression's own result type instead of a schema
                // attribute type.
                if (column.InternalColumnName.ToUpper().StartsWith("=COALESCE") ||
                    column.InternalColumnName.ToUpper().StartsWith("=SUBQUERY") ||
                    column.InternalColumnName.ToUpper().StartsWith("=CASE") ||
                    (attribute == null && isExpression)) //some special expression cases (is taken from search box in ucColumnChooser.aspx page)
                {
                    // With a target column set, the column is kept only when its name, with or
                    // without "=", matches the target case-insensitively.
                    if (!string.IsNullOrEmpty(attributeDisplayExpr) && string.Compare(column.InternalColumnName, attributeDisplayExpr, true) != 0 && string.Compare(column.InternalColumnName.Substring(1), attributeDisplayExpr, true) != 0)
                        continue;

                    //react on '[null]' and '[not null]'
                    if (Regex.IsMatch(searchKeyword, isNullPattern))
                    {
                        SetFirst(ref keywordLikeClause, ref isFirst);
                        // For example, the keyword "[null]" on the expression =A gives "A is
                        // null".
                        keywordLikeClause += string.Format("{0} is null", isExpression ? attrName : string.Format("[{0}]", attrName));
                    }
                    else if (Regex.IsMatch(searchKeyword, isNullPatternNegative))
                    {
                        SetFirst(ref keywordLikeClause, ref isFirst);
                        keywordLikeClause += string.Format("{0} is not null", isExpression ? attrName : string.Format("[{0}]", attrName));
                    }
                    else
                    {
                        //not~ operation 
                        switch (GetAttributeType(objectClassID, column.InternalColumnName))
                        {
                            // Each case passes true as the expression flag, so the raw expression
                            // text is used and no bracket pattern applies. Types not listed fall
                            // to the string cast form.
                            case AttributeType.DateTime:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildDateTypeExpression(true, attrName, searchKeyword, String.Empty, column.IsFormatNull() ? string.Empty : column.Format, ref sign);
                                break;
                            case AttributeType.Bool:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildBoolTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            case AttributeType.Decimal:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildDecimalTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            case AttributeType.Single:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildFloatTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            case AttributeType.Int:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildIntTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            case AttributeType.Long:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildLongTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            case AttributeType.String:
                            case AttributeType.Blob:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildStringTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign, isKeyboardSearchNotLike);
                                break;
                            case AttributeType.Guid:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildGuidTypeExpression(true, attrName, searchKeyword, String.Empty, ref sign);
                                break;
                            default:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                // The expression text after "=" is cast to string and compared as
                                // text, so unknown result types can still be matched.
                                keywordLikeClause += BuildStringTypeCastExpression(true, column.InternalColumnName.Substring(1), searchKeyword, String.Empty, ref sign, isKeyboardSearchNotLike);
                                break;
                        }
                    }
                }
                else
                {
                    // Plain column names that are not in the class schema add nothing.
                    if (attribute == null)
                    {
                        continue;
                    }

                    string attributeRelDislpayExpr = string.Empty;
                    // Relation attributes get their display expression for the Guid branch.
                    // Internal non-relation attributes are skipped unless they come from an
                    // expression.
                    if (IsRelationAttribute(attribute))
                        attributeRelDislpayExpr = GetRelationDisplayExpression(attribute);
                    else if (attribute.IsInternal && !isExpression)//internal attribute, always be in expression and never be attributeDisplayExpr inside expression attrName (because internal attribute never be as attrDisplayExpr which is not in expression, it is in expression always)
                        continue;

                    // With a target column set, only a column whose name equals the target with
                    // its leading "=" removed is kept. Unlike the special expression branch, this
                    // comparison is case sensitive.
                    if (attributeDisplayExpr != string.Empty && (attributeDisplayExpr.StartsWith("=") ? attributeDisplayExpr.Substring(1) : attributeDisplayExpr) != attrName)
                        continue;

                    // Only listed value types are searched. Blob columns are searched only when a
                    // target column is given, never in a whole-grid search.
                    switch (attribute.AttributeValueType)
                    {
                        case AttributeType.Blob:
                            if (string.IsNullOrEmpty(attributeDisplayExpr))
                                continue;
                            break;
                        case AttributeType.String:
                        case AttributeType.Guid:
                        case AttributeType.Int:
                        case AttributeType.DateTime:
                        case AttributeType.Long:
                        case AttributeType.Single:
                        case AttributeType.Bool:
                        case AttributeType.Decimal:
                        case AttributeType.ObjectReference:
                        case AttributeType.Text:
                            break;
                        default:
                            continue;
                    }

                    //an attribute name already in brackets is used as it is
                    string expressionFormat;
                    // A name already in brackets is used as it is, and a bare name is bracketed.
                    // For example Price becomes [Price].
                    if (attrName.StartsWith("[") && attrName.EndsWith("]"))
                    {
                        expressionFormat = "{0}";
                    }
                    else
                    {
                        expressionFormat = "[{0}]";
                    }

                    // The null checks use the bracket form for plain columns, so "[null]" on Price
                    // gives "[Price] is null".
                    if (Regex.IsMatch(searchKeyword, isNullPattern))
                    {
                        SetFirst(ref keywordLikeClause, ref isFirst);
                        keywordLikeClause += string.Format("{0} is null", isExpression ? attrName : string.Format(expressionFormat, attrName));
                    }
                    else if (Regex.IsMatch(searchKeyword, isNullPatternNegative))
                    {
                        SetFirst(ref keywordLikeClause, ref isFirst);
                        keywordLikeClause += string.Format("{0} is not null", isExpression ? attrName : string.Format(expressionFormat, attrName));
                    }
                    else
                    {
                        switch (attribute.AttributeValueType)
                        {
                            case AttributeType.Bool:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildBoolTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                break;
                            case AttributeType.String:
                            case AttributeType.Blob:
                            case AttributeType.Text:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildStringTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign, isKeyboardSearchNotLike);
                                break;
                            case AttributeType.Guid:
                                // A Guid column with no referenced class or no display expression
                                // is compared as a raw GUID.
                                if (attribute.ReferencedClassName == null || string.IsNullOrEmpty(attributeRelDislpayExpr))
                                {
                                    SetFirst(ref keywordLikeClause, ref isFirst);
                                    keywordLikeClause += BuildGuidTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                }
                                else if (!string.IsNullOrEmpty(attributeRelDislpayExpr))
                                {
                                    SetFirst(ref keywordLikeClause, ref isFirst);

                                    // The relation display text accepts only Equal, NotEqual,
                                    // NotLike and Like, and any other sign becomes Equal. This
                                    // change reaches the caller through the ref parameter when a
                                    // target column is set.
                                    if (sign != ComparerOperation.Equal && sign != ComparerOperation.NotEqual && sign != ComparerOperation.NotLike && sign != ComparerOperation.Like)
                                    {
                                        sign = ComparerOperation.Equal;
                                    }

                                    string format;

                                    switch (sign)
                                    {
                                        case ComparerOperation.Equal:
                                            // Equal compares the whole display text. Like and the
                                            // NotLike forms match the keyword as a prefix.
                                            format = "(({0}) is not null and (({0}) = '{1}'))";
                                            break;
                                        case ComparerOperation.Like:
                                            format = "(({0}) is not null and (({0}) like '{1}%'))";
                                            break;
                                        default:
                                            {
                                                //NOT LIKE
                                                if (isKeyboardSearchNotLike == false)
                                                {
                                                    // A targeted NotLike is negated here. A whole-grid
                                                    // NotLike stays positive because the whole clause is
                                                    // negated at the end.
                                                    format = "not(({0}) is not null and (({0}) like '{1}%'))";
                                                }
                                                else
                                                {
                                                    format = "(({0}) is not null and (({0}) like '{1}%'))";
                                                }
                                                break;
                                            }
                                    }

                                    // The attribute name is used as a case-insensitive regex
                                    // pattern and replaced by its display expression. For example
                                    // attrName Owner with display expression Owner[FullName] gives
                                    // Owner[FullName].
                                    string tempExpression = Regex.Replace(attrName, attribute.Name, attributeRelDislpayExpr, RegexOptions.IgnoreCase);

                                    // For example Like with keyword Sm gives ((Owner[FullName]) is
                                    // not null and ((Owner[FullName]) like 'Sm%')).
                                    keywordLikeClause += string.Format(format, tempExpression, searchKeyword);
                                }
                                break;
                            case AttributeType.Int:
                                // Display-pickup integers are matched through their pickup text.
                                // The keyword is looked up in the pickup table and compared with
                                // the stored value of the first match.
                                if (attribute.PickupAttribute == PickupAttribute.Display)
                                {
                                    // Only Equal and NotEqual make sense for a pickup value, so
                                    // any other sign becomes Equal and is passed back to the
                                    // caller.
                                    if (sign != ComparerOperation.Equal && sign != ComparerOperation.NotEqual)
                                    {
                                        sign = ComparerOperation.Equal;
                                    }

                                    // The pickup table is searched with the target column
                                    // expression, the tab ID and the allowed types. When nothing
                                    // matches, this column adds no part.
                                    SearchPickupInfo pickupInfo = SearchAreaService.GetPickupTable(objectClassID, attributeDisplayExpr, SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID), searchKeyword, tabulatorID, allowedTypes);
                                    if (pickupInfo != null && pickupInfo.PickupTable.Rows.Count > 0)
                                    {
                                        SetFirst(ref keywordLikeClause, ref isFirst);
                                        // sign to pattern
                                        string pattern;

                                        //Equal
                                        if (sign == ComparerOperation.Equal)
                                        {
                                            pattern = "({0} is not null and ({0} = {1}))";
                                        }
                                        else //NOT LIKE
                                        {
                                            if (isKeyboardSearchNotLike == false)
                                            {
                                                pattern = "not({0} is not null and ({0} = {1}))";
                                            }
                                            else
                                            {
                                                pattern = "({0} is not null and ({0} = {1}))";
                                            }
                                        }

                                        // The target expression without "=" is compared with the
                                        // first pickup value. For example, target =Status and
                                        // stored value 3 give (Status is not null and (Status =
                                        // 3)).
                                        keywordLikeClause += string.Format(
                                            pattern,
                                            attributeDisplayExpr.StartsWith("=") ? attributeDisplayExpr.Substring(1) : attributeDisplayExpr,
                                            pickupInfo.PickupTable.Rows[0][pickupInfo.PickupAttribute]);
                                    }
                                }
                                else
                                {
                                    // Plain integers are parsed from the keyword. A keyword that
                                    // does not parse gives the never-true part 0 = 1.
                                    SetFirst(ref keywordLikeClause, ref isFirst);
                                    keywordLikeClause += BuildIntTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                }
                                break;
                            case AttributeType.DateTime:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildDateTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, column.IsFormatNull() ? string.Empty : column.Format, ref sign);
                                break;
                            case AttributeType.Decimal:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildDecimalTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                break;
                            // Object references are compared numerically through the decimal
                            // builder.
                            case AttributeType.ObjectReference:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildDecimalTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                break;
                            case AttributeType.Single:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildFloatTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                break;
                            case AttributeType.Long:
                                SetFirst(ref keywordLikeClause, ref isFirst);
                                keywordLikeClause += BuildLongTypeExpression(isExpression, attrName, searchKeyword, expressionFormat, ref sign);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // The closing parenthesis is added only when some part exists. For example two parts
            // give "(A or B) ".
            if (keywordLikeClause != null)
                keywordLikeClause += ") ";

            //not~ operation
            if (isKeyboardSearchNotLike == true)
            {
                // Negates the whole positive clause for a whole-grid NotLike. If no column added a
                // part, the null clause formats as not().
                keywordLikeClause = string.Format("not({0})", keywordLikeClause);
                sign = orgSign;
            }


            // The caller's operation is restored for whole-grid searches. Only targeted searches
            // can receive a narrowed sign back.
            if (string.IsNullOrEmpty(attributeDisplayExpr))
            {
                sign = orgSign;
            }

            // Null means no column produced a part, while an empty string means the keyword was
            // empty.
            return keywordLikeClause;
        }

        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="gridLayoutID">The grid layout ID.</param>
        /// <param name="searchKeyword">The search keyword.</param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword)
        {
            // An empty display expression selects a whole-grid search over every layout column.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, string.Empty, null);
        }

        /// <summary>
        /// Builds the keyword like clause.
        /// </summary>
        /// <param name="objectClassID">The object class ID.</param>
        /// <param name="gridLayoutID">The grid layout ID.</param>
        /// <param name="searchKeyword">The search keyword.</param>
        /// <param name="scopeExpressions">The scope expressions.</param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword,
            List<string> scopeExpressions)
        {
            // Whole-grid search limited to the listed internal column names.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, string.Empty, scopeExpressions);
        }

        /// <summary>
        /// builds the keyword like clause
        /// </summary>
        /// <param name="objectClassID"></param>
        /// <param name="gridLayoutID"></param>
        /// <param name="searchKeyword"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword,
            ref ComparerOperation operation)
        {
            // Whole-grid search without a scope list. The operation is restored before it returns
            // to the caller.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, string.Empty, null, ref operation);
        }

        /// <summary>
        /// build the keyworke like cluase
        /// </summary>
        /// <param name="objectClassID"></param>
        /// <param name="gridLayoutID"></param>
        /// <param name="searchKeyword"></param>
        /// <param name="scopeExpressions"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static string BuildKeywordLikeClause(Guid objectClassID, Guid gridLayoutID, string searchKeyword,
            List<string> scopeExpressions, ref ComparerOperation operation)
        {
            // Whole-grid search with a scope list and a caller-supplied operation.
            return BuildKeywordLikeClause(objectClassID, gridLayoutID, searchKeyword, string.Empty, scopeExpressions, ref operation);
        }

        /// <summary>
        /// Builds a bool test from the keywords "0" and "1". Any other keyword matches values that
        /// are neither 0 nor 1.
        /// </summary>
        private static string BuildBoolTypeExpression(bool expr, string attrName, string searchKeyword, string pattern,
            ref ComparerOperation signOperator)
        {
            // The builder copies the ref sign into a local and never assigns it back, so the
            // caller's sign is not changed here. Signs other than Equal and NotEqual become Equal.
            Search.ComparerOperation sign = signOperator;

            if (sign != Search.ComparerOperation.Equal && sign != Search.ComparerOperation.NotEqual)
            {
                sign = Search.ComparerOperation.Equal;
            }

            string attr = expr ? attrName : string.Format(pattern, attrName);
            string sqlExpression;

            if (searchKeyword == "0")
            {
                if (sign == Search.ComparerOperation.Equal)
                {
                    // "0" with Equal also matches nulls. For example [Active] gives "[Active] is
                    // NULL or [Active] = 0".
                    sqlExpression = string.Format("is NULL or {0} = 0", attr);
                }
                else
                {
                    // NotEqual with "0" requires a non-null value other than 0.
                    sqlExpression = string.Format("is NOT NULL and {0} <> 0", attr);
                }
            }
            else if (searchKeyword == "1")
            {
                if (sign == Search.ComparerOperation.Equal)
                {
                    // The attribute is put in front by the final format, so Equal with "1" gives
                    // "[Active] = 1".
                    sqlExpression = string.Format("= 1");
                }
                else
                {
                    // NotEqual with "1" matches nulls and any value other than 1.
                    sqlExpression = string.Format("is NULL or {0} <> 1", attr);
                }
            }
            else
            {
                // Any keyword other than 0 or 1 gives a test for non-null values that are neither
                // 0 nor 1.
                sqlExpression = string.Format(" <> 1 and {0} <> 0 and {0} is NOT NULL ", attr);
            }

            // Joins the attribute and the comparison text with one space.
            return string.Format("{0} {1}", attr, sqlExpression);
        }

        /// <summary>
        /// Builds a text comparison. Equal is an exact match and Like is a prefix match, while a
        /// targeted NotLike negates the prefix match.
        /// </summary>
        private static string BuildStringTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, ref ComparerOperation signOperator, bool isKeyboardSearchNotLike)
        {
            ComparerOperation sign = signOperator;

            // Signs other than Equal, NotLike and Like become Equal in the local copy.
            if (sign != Search.ComparerOperation.Equal
                && sign != Search.ComparerOperation.NotLike
                && sign != Search.ComparerOperation.Like)
            {
                sign = Search.ComparerOperation.Equal;
            }

            // Expressions are used raw, and plain names go through the bracket pattern supplied by
            // the caller.
            string attr = expr ? attrName : string.Format(pattern, attrName);

            string format = string.Empty;

            switch (sign)
            {
                case Search.ComparerOperation.Equal:
                    format = "(({0}) is not null and (({0}) = '{1}'))";
                    break;
                case Search.ComparerOperation.NotLike:
                    //NOT LIKE SIGN
                    if (isKeyboardSearchNotLike == true)
                    {
                        // For a whole-grid NotLike the part stays positive, because the caller
                        // negates the whole clause.
                        format = "(({0}) is not null and (({0}) like '{1}%'))";
                    }
                    else
                    {
                        format = "not(({0}) is not null and (({0}) like '{1}%'))";
                    }
                    break;
                case Search.ComparerOperation.Like:
                    format = "(({0}) is not null and (({0}) like '{1}%'))";
                    break;
                default:
                    break;
            }
            // For example Like on [Name] with keyword Sm gives (([Name]) is not null and (([Name])
            // like 'Sm%')).
            return string.Format(format, attr, searchKeyword);
        }

        /// <summary>
        /// Compares an expression by casting its value to string first, for result types that have
        /// no typed builder.
        /// </summary>
        private static string BuildStringTypeCastExpression(bool expr, string attrName, string searchKeyword, string pattern, ref ComparerOperation signOperator, bool isKeyboardSearchNotLike)
        {
            ComparerOperation sign = signOperator;

            // Same narrowing as the string builder: signs other than Equal, NotLike and Like
            // become Equal.
            if (sign != ComparerOperation.Equal && sign != ComparerOperation.NotLike && sign != ComparerOperation.Like)
            {
                sign = ComparerOperation.Equal;
            }

            string attr = expr ? attrName : string.Format(pattern, attrName);

            string format = string.Empty;

            switch (sign)
            {
                case ComparerOperation.Equal:
                    // Equal casts both sides of the null test and the comparison, so a non-text
                    // result can be compared with the keyword.
                    format = "(cast({0},string) is not null and (cast({0},string) = '{1}'))";
                    break;
                case ComparerOperation.NotLike:
                    //NOT LIKE SIGN
                    if (isKeyboardSearchNotLike == true)
                    {
                        // NotLike uses the keyword as the whole like pattern, without the trailing
                        // % that Like adds.
                        format = "(cast({0},string) is not null and (cast({0},string) like '{1}'))";
                    }
                    else
                    {
                        format = "not(cast({0},string) is not null and (cast({0},string) like '{1}'))";
                    }
                    break;
                case ComparerOperation.Like:
                    format = "(cast({0},string) is not null and (cast({0},string) like '{1}%'))";
                    break;
            }

            // The sign was narrowed before the switch, so every case leaves format set.
            return string.Format(format, attr, searchKeyword);
        }

        /// <summary>
        /// Builds an integer comparison, or the never-true part 0 = 1 when the keyword does not
        /// convert.
        /// </summary>
        private static string BuildIntTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            ComparerOperation sign = signOperator;
            string attr = expr ? attrName : string.Format(pattern, attrName);
            try
            {
                // Convert.ToInt32 throws on text or out-of-range input such as 99999999999. The
                // catch then turns it into 0 = 1.
                int theValue = Convert.ToInt32(searchKeyword);
                // The comparer maps Like to "=" for numeric types. For example More with keyword
                // 42 on [Qty] gives (([Qty]) is not null and (([Qty]) > 42)).
                rtLikePart += string.Format("(({0}) is not null and (({0}) {1} {2}))", attr,
                    GetComparerSign(sign, DataLayer.Query.AttributeType.Int),
                    theValue.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                rtLikePart += "0 = 1";
            }

            return rtLikePart;
        }

        /// <summary>
        /// Decimal counterpart of the integer builder, with the same parenthesised format and the
        /// same 0 = 1 result on parse failure.
        /// </summary>
        private static string BuildDecimalTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            ComparerOperation sign = signOperator;
            string attr = expr ? attrName : string.Format(pattern, attrName);
            try
            {
                // Parsing uses the current culture. The value is then written with invariant
                // formatting, so the query always receives a dot as decimal separator.
                decimal theValue = Convert.ToDecimal(searchKeyword);
                rtLikePart += string.Format("(({0}) is not null and (({0}) {1} {2}))", attr,
                    GetComparerSign(sign, DataLayer.Query.AttributeType.Decimal),
                    theValue.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                rtLikePart += "0 = 1";
            }

            return rtLikePart;
        }

        /// <summary>
        /// Floating-point comparison typed as Single for the comparer mapping.
        /// </summary>
        private static string BuildFloatTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            ComparerOperation sign = signOperator;
            string attr = expr ? attrName : string.Format(pattern, attrName);
            try
            {
                // Under a culture that uses a comma as decimal separator, the keyword 1,5 parses
                // as 1.5 and is written as 1.5.
                double theValue = Convert.ToDouble(searchKeyword);
                rtLikePart += string.Format("(({0}) is not null and (({0}) {1} {2}))", attr,
                    GetComparerSign(sign, DataLayer.Query.AttributeType.Single),
                    theValue.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                rtLikePart += "0 = 1";
            }

            return rtLikePart;
        }

        /// <summary>
        /// Long comparison. Unlike the other numeric builders, the right-hand side leaves the
        /// attribute unparenthesised.
        /// </summary>
        private static string BuildLongTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            ComparerOperation sign = signOperator;
            string attr = expr ? attrName : string.Format(pattern, attrName);
            try
            {
                long theValue = Convert.ToInt64(searchKeyword);
                rtLikePart += string.Format("(({0}) is not null and ({0} {1} {2}))", attr,
                    GetComparerSign(sign, DataLayer.Query.AttributeType.Long),
                    theValue.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                rtLikePart += "0 = 1";
            }

            return rtLikePart;
        }

        /// <summary>
        /// Builds a date comparison. An integer keyword matches day, month or year, and a date
        /// keyword gives a range covering the whole day. Text that parses as neither gives 0 = 1.
        /// </summary>
        private static string BuildDateTypeExpression(bool expr, string attrName, string searchKeyword,
            string pattern, string format, ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            ComparerOperation sign = signOperator;
            string attr = expr ? attrName : string.Format(pattern, attrName);

            try
            {
                int day;
                //if only int is present in the search, then it should be parsed against different fields 
                bool isInt = Int32.TryParse(searchKeyword, out day);

                if (isInt)
                {
                    sign = Search.ComparerOperation.Equal;
                    rtLikePart = string.Format("(({0}) is not null and (DatePart(day,{0}) = '{1}' or DatePart(month,{0}) = '{1}' or DatePart(year,{0}) = '{1}'))", attr, day);
                }
                else
                {
                    try
                    {
                        DateTime searchDateTime;
                        DateTime searchNexDateTime;

                        // Keywords that are not dates produce the never-true part instead of an
                        // exception.
                        if (!DateTime.TryParse(searchKeyword, out searchDateTime))
                        {
                            return "0 = 1";
                        }

                        // The parsed keyword is treated as local time and converted to UTC before
                        // it is compared with stored values.
                        searchDateTime = ConvertHelper.LocalTimeToUTC(searchDateTime);

                        // Dates earlier than a fixed minimum date are raised to it, so the literal
                        // stays within the range the database accepts.
                        DateTime minDateForSql = ConvertHelper.LocalTimeToUTC(DateTime.Parse("01.01.1900"));
                        if (searchDateTime < minDateForSql)
                            searchDateTime = minDateForSql;

                        // The next-day bound makes Equal cover the whole day: values at or after
                        // the start and before the following start.
                        searchNexDateTime = searchDateTime.AddDays(1);

                        // Both bounds are written in a sortable year-month-day hour:minute:second
                        // form inside # delimiters.
                        string startDateTimeString = searchDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        string startNextDateTimeString = searchNexDateTime.ToString("yyyy-MM-dd HH:mm:ss");

                        // LessEqual uses the next-day bound so the entire day is included. More
                        // also uses it, so it matches only values after that whole day.
                        switch (sign)
                        {
                            case Search.ComparerOperation.Less:
                                rtLikePart += string.Format("(({0}) is not null and {0} < #{1}#)", attr, startDateTimeString);
                                break;
                            case Search.ComparerOperation.LessEqual:
                                rtLikePart += string.Format("(({0}) is not null and {0} <= #{1}#)", attr, startNextDateTimeString);
                                break;
                            case Search.ComparerOperation.Equal:
                                rtLikePart += string.Format("(({0}) is not null and {0} >= #{1}# AND {0} < #{2}#)", attr, startDateTimeString, startNextDateTimeString);
                                break;
                            case Search.ComparerOperation.MoreEqual:
                                rtLikePart += string.Format("(({0}) is not null and {0} >= #{1}#)", attr, startDateTimeString);
                                break;
                            case Search.ComparerOperation.More:
                                rtLikePart += string.Format("(({0}) is not null and {0} > #{1}#)", attr, startNextDateTimeString);
                                break;
                            case Search.ComparerOperation.NotEqual:
                                // NotEqual matches nulls and any value outside the one-day range.
                                rtLikePart += string.Format("(({0}) is null OR (({0}) is not null and ({0} < #{1}# OR {0} >= #{2}#)))", attr, startDateTimeString, startNextDateTimeString);
                                break;
                            default:
                                // Signs without their own case fall back to the same one-day range
                                // as Equal.
                                rtLikePart += string.Format("(({0}) is not null and {0} >= #{1}# AND {0} < #{2}#)", attr, startDateTimeString, startNextDateTimeString);//to keep compatibility
                                break;
                        }

                    }
                    catch (Exception)
                    {
                        return "0 = 1";
                    }
                }
            }
            catch (Exception)
            {
                return "0 = 1";
            }

            return rtLikePart;
        }

        /// <summary>
        /// Maps an operation to its query operator. Signs not listed become "=".
        /// </summary>
        private static string GetComparerSign(ComparerOperation sign)
        {
            switch (sign)
            {
                case Search.ComparerOperation.Less:
                    return "<";
                case Search.ComparerOperation.LessEqual:
                    return "<=";
                case Search.ComparerOperation.Equal:
                    return "=";
                case Search.ComparerOperation.More:
                    return ">";
                case Search.ComparerOperation.MoreEqual:
                    return ">=";
                case Search.ComparerOperation.NotEqual:
                    return "<>";
                case Search.ComparerOperation.Like:
                    return "like";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Like has no meaning for numbers and bools, so for those types it becomes "=". For
        /// example Like with Int gives "=".
        /// </summary>
        private static string GetComparerSign(ComparerOperation sign, DataLayer.Query.AttributeType type)
        {
            if (sign == ComparerOperation.Like && (type == DataLayer.Query.AttributeType.Int || type == DataLayer.Query.AttributeType.Decimal ||
                type == DataLayer.Query.AttributeType.Bool || type == DataLayer.Query.AttributeType.Long || type == DataLayer.Query.AttributeType.Single))
            {
                sign = ComparerOperation.Equal;
            }

            return GetComparerSign(sign);
        }

        /// <summary>
        /// Builds an exact GUID equality. The sign is ignored and the bracket form is applied
        /// directly instead of the caller's pattern.
        /// </summary>
        private static string BuildGuidTypeExpression(bool expr, string attrName, string searchKeyword, string pattern,
            ref ComparerOperation signOperator)
        {
            string rtLikePart = string.Empty;

            string attr = expr ? attrName : string.Format("[{0}]", attrName);

            // Accepts the 8-4-4-4-12 hex form with optional surrounding braces, in either letter
            // case.
            string patGuid = @"^\{?[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}?$";

            // A keyword that is not a GUID is compared with the empty GUID, so the part matches
            // only rows that hold that value.
            if (Regex.IsMatch(searchKeyword, patGuid))
                rtLikePart += string.Format("{0} = '{1}'", attr, searchKeyword);
            else
                rtLikePart += string.Format("{0} = '{1}'", attr, Guid.Empty.ToString());

            return rtLikePart;
        }

        /// <summary>
        /// Deletes the attributes collection info cash.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        public static void DeleteCollInfoCash(string classID)
        {
            // The string is parsed with the Guid constructor, which throws on text that is not a
            // GUID.
            DeleteCollInfoCash(new Guid(classID));
        }

        public static void DeleteCollInfoCashAllCultures(string classID)
        {
            // String overload of the all-culture delete, with the same parsing rule.
            DeleteCollInfoCashAllCultures(new Guid(classID));
        }

        /// <summary>
        /// Deletes the cached information of the class or grid layout base ID.
        /// </summary>
        /// <param name="classID">The class ID or grid layout base ID.</param>
        public static void DeleteCollInfoCash(Guid classID)
        {
            // Clears the current culture's caches for an ID that may be a class ID or a layout
            // base ID. When it resolves to a class, the class's entries and its default-layout
            // mapping are cleared as well.
            ComplexExpressionSchemaAttributesCacheManager.DeleteSchemaAttribute(classID);

            // Removes the GridLayoutInfo entry for this ID from the current culture only.
            ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.Delete(_GRIDLAYOUTGC, classID);
            SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.Delete(_PICKUPLAYOUTGC, classID);
            SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.Delete(_PICKUPIMAGELAYOUTGC, classID);
            Guid testGuid = Guid.Empty;
            // A layout base ID resolves to its owning class, and the delete recurses for that
            // class. The class ID itself then normally resolves to nothing, which ends the
            // recursion.
            if ((testGuid = GetClassIDByGridLayoutBaseID(classID)) != Guid.Empty)
            {
                DeleteCollInfoCash(testGuid);
                // The default-layout mapping is keyed by class, so it is removed under the
                // resolved class ID.
                SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.Delete(_GUIDLAYOUTGC, testGuid);
            }
            else
                SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.Delete(_GUIDLAYOUTGC, classID);
        }

        /// <summary>
        /// Clears every culture's caches for a class or layout base ID. The lookup that follows can
        /// run inside the caller's transaction.
        /// </summary>
        public static void DeleteCollInfoCashAllCultures(Guid classID, SPSTransaction transaction)
        {
            // The expression cache is cleared for all culture suffixes, not only for the current
            // one.
            ComplexExpressionSchemaAttributesCacheManager.DeleteSchemaAttributeAllCultures(classID);

            ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>.DeleteAllCultures(_GRIDLAYOUTGC, classID);
            SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.Delete(_PICKUPLAYOUTGC, classID);
            SessionManager.CacheManager<Dictionary<Guid, string>, Guid, string>.Delete(_PICKUPIMAGELAYOUTGC, classID);
            // The reverse map is removed before the class lookup, so that lookup reads the
            // database instead of a possibly outdated cached answer.
            SessionManager.CacheManager<Dictionary<Guid, GridClassShortInfo>, Guid, GridClassShortInfo>.Delete(_GUIDCLASSLAYOUTGC, classID);

            Guid testGuid = Guid.Empty;
            // When the ID is a layout base, the owning class is cleared recursively. Its
            // default-layout mapping is dropped too, so the default layout is looked up again.
            if ((testGuid = GetClassIDByGridLayoutBaseID(classID, transaction)) != Guid.Empty)
            {
                DeleteCollInfoCashAllCultures(testGuid);
                SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.Delete(_GUIDLAYOUTGC, testGuid);
            }
            else
            {
                SessionManager.CacheManager<Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.Delete(_GUIDLAYOUTGC, classID);
            }
        }

        public static void DeleteCollInfoCashAllCultures(Guid classID)
        {
            // Clears all cultures without a transaction.
            DeleteCollInfoCashAllCultures(classID, null);
        }

        public static void DeleteCollInfoCashAllCulturesByObjectId(Guid objectId)
        {
            using (new SpsBizLogicSecurityContext())
            {
                // Finds layout bases whose Expression-ObjectID equals the object ID. Only the
                // first matching row is cleared.
                DataTable dt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSContentClassGridLayoutBase"),
                    "ID", string.Format("[Expression-ObjectID] = '{0}'", objectId));

                if (dt.Rows.Count > 0)
                {
                    DeleteCollInfoCashAllCultures(ConvertHelper.ParseGuid(dt.Rows[0]["ID"]));
                }
            }
        }

        /// <summary>
        /// Loads without a transaction.
        /// </summary>
        protected static FragmentRequestList LoadFragment(IRequest itemCause)
        {
            return LoadFragment(itemCause, null);
        }

        /// <summary>
        /// Runs one request inside a business-logic security context. The object name, extra
        /// columns and filter are copied from the request item, and automatic column selection is
        /// used.
        /// </summary>
        protected static FragmentRequestList LoadFragment(IRequest itemCause, SPSTransaction transaction)
        {
            using (new SpsBizLogicSecurityContext())
            {
                FragmentRequestList rtResult = new FragmentRequestList();

                FragmentRequestBase request = new FragmentRequestBase(itemCause.SPSObjectName, ColumnSelectOption.Auto, itemCause.SPSAdditionalColumns);
                request.Where = itemCause.SPSWhere;

                rtResult.Add(request);
                // The transaction is used when one is passed, otherwise a normal load runs.
                if (transaction != null)
                    rtResult.Load(transaction);
                else
                    rtResult.Load();

                return rtResult;
            }
        }

        /// <summary>
        /// Strips one pair of enclosing brackets: "[Price]" becomes "Price" and "[]" becomes an
        /// empty string. Null, empty and unbracketed text are returned as they are.
        /// </summary>
        public static string CheckBracketExpression(string expression)
        {
            if (!string.IsNullOrEmpty(expression))
            {
                if (expression.StartsWith("[") && expression.Substring(expression.Length - 1, 1) == "]")
                    return expression.Substring(1, expression.Length - 2);
            }
            return expression;
        }

        /// <summary>
        /// Resolves a column to attribute info. Plain names map to the schema attribute ID, or to
        /// Guid.Empty when unknown, and are not cached. "=" expressions are parsed and stored in
        /// the expression cache.
        /// </summary>
        private static SPSAttributeInfo GetSPSAttributeInfo(Guid classID, SPSReaderAttributeCollection schemaAttributes, string expression)
        {
            SPSAttributeInfo result;

            if (!expression.StartsWith("="))
            {
                // The bracket-stripped name is looked up twice, once for the null test and once
                // for the ID.
                result = new SPSAttributeInfo(schemaAttributes[CheckBracketExpression(expression)] != null ? schemaAttributes[CheckBracketExpression(expression)].ID : Guid.Empty);
            }
            else
            {
                result = GetExprSchemaAttribute(classID, expression);
                // Caching here lets GetAttributeType answer for this expression later without
                // parsing it again.
                ComplexExpressionSchemaAttributesCacheManager.AddSchemaAttribute(classID, expression, result);
            }
            return result;
        }

        /// <summary>
        /// Parses a column expression and returns the schema attribute at the end of its chain.
        /// When the expression has no chain, the computed result type is returned instead.
        /// Non-expressions return null.
        /// </summary>
        internal static SPSAttributeInfo GetExprSchemaAttribute(Guid objectID, string expresion)
        {
            if (!expresion.StartsWith("="))
                return null;

            SPSReaderAttribute schemaAttribute = null;
            // The leading "=" is dropped and an alias is added, so =X is parsed as "X as
            // ChainEndColumn" and can be found again by that alias.
            string expr = string.Format("{0} as ChainEndColumn", expresion.Substring(1));

            ColumnExpressionParser exParser = new ColumnExpressionParser();
            ExpressionTable exTable = exParser.ParseAndAddSchemaInfo(objectID, expr);

            // Only expressions with children have an attribute chain. Other results are plain
            // computed columns.
            BaseExpressionWithChilds fld = exTable["ChainEndColumn"] as BaseExpressionWithChilds;

            if (fld != null)
            {
                AttributeExpression attrExpression = fld.AttributeExpressionChainEnd;

                if (attrExpression != null)
                    schemaAttribute = attrExpression.ReaderAttribute;

                // An expression whose chain ends in no attribute yields info with Guid.Empty.
                return new SPSAttributeInfo(schemaAttribute != null ? schemaAttribute.ID : Guid.Empty);
            }
            else
                return new SPSAttributeInfo(exTable["ChainEndColumn"].AttributeType);
        }

        /// <summary>
        /// Adds one default column per schema attribute, skipping internal and Binary attributes.
        /// Positions start at 1 and follow the collection order, and only the first column gets
        /// Sorting = 1.
        /// </summary>
        private static void LoadContentGridColumnSotingBySchemaAttr(ContentGridColumnSorting contentGridColumnSorting, SPSReaderAttributeCollection schemaAttributes)
        {
            int position = 0;
            foreach (SPSReaderAttribute sra in schemaAttributes)
            {
                if (sra.IsInternal || sra.AttributeValueType == AttributeType.Binary)
                    continue;

                ContentGridColumnSorting.ContentGridColumnPositionRow ccpr = contentGridColumnSorting.ContentGridColumnPosition.NewContentGridColumnPositionRow();
                // Each default row gets a new sequential GUID, so rows created together have
                // increasing IDs.
                ccpr.ID = SequentialGuid.NewSqlGuid();
                ccpr.InternalColumnName = sra.Name.ToString();
                ccpr.ColumnPosition = ++position;
                // The caption is the localized text and may be empty. GetColumns then fills it
                // with the attribute name.
                ccpr.DisplayColumnName = sra.CultureInfo();
                ccpr.Format = "";
                ccpr.ColumnColor = "0xffffffff";
                ccpr.ColumnWidth = "100px";
                // Only the first default column carries the sort flag, so the grid sorts by it
                // initially.
                if (position == 1)
                    ccpr.Sorting = 1;

                contentGridColumnSorting.ContentGridColumnPosition.AddContentGridColumnPositionRow(ccpr);
            }
        }

        /// <summary>
        /// Opens the clause with "(" on the first part and adds " or " before each later part. The
        /// caller closes the clause with ") " once at the end.
        /// </summary>
        private static void SetFirst(ref string keywordLikeClause, ref bool isFirst)
        {
            if (isFirst)
            {
                keywordLikeClause = "(";
                isFirst = false;
            }
            else
            {
                keywordLikeClause += " or ";
            }
        }

        /// <summary>
        /// Rejects only Binary attributes as unsearchable; every other type passes.
        /// </summary>
        private static bool CheckAttribute(SPSReaderAttribute attribute)
        {

            switch (attribute.AttributeValueType)
            {
                case AttributeType.Binary:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule for resolved info, using its stored type, so computed expressions are checked
        /// as well.
        /// </summary>
        private static bool CheckAttribute(SPSAttributeInfo attributeInfo)
        {
            switch (attributeInfo.AttributeType)
            {
                case AttributeType.Binary:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the MD5 digest of the ASCII bytes of the value as uppercase hex with the hyphens
        /// removed, for example 32 characters for any input.
        /// </summary>
        private static String getHash(String value)
        {
            return BitConverter.ToString(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(value))).Replace("-", "");
        }


        /// <summary>
        /// Shared cache for the attribute information of column expressions
        /// </summary>
        internal class ComplexExpressionSchemaAttributesCacheManager
        {
            /// <summary>
            /// Each UI culture gets its own collection, for example
            /// CG-ExpressionAttributesCollection-en-US, so expression info is split by culture.
            /// </summary>
            private static string _keyCG
            {
                get { return string.Format("{0}-{1}", KeyCG, System.Threading.Thread.CurrentThread.CurrentUICulture.Name); }
            }
            /// <summary>
            /// The public base key is also the prefix that the all-cultures delete searches for.
            /// Changing it changes every derived key.
            /// </summary>
            public static string KeyCG = "CG-ExpressionAttributesCollection";
            /// <summary>
            /// One lock guards reads and writes of the nested dictionaries, because they are shared
            /// by all requests.
            /// </summary>
            static readonly object _padlock = new object();

            /// <summary>
            /// Returns null when the culture collection, the class or the expression is missing. A
            /// stored info is returned as it is.
            /// </summary>
            public static SPSAttributeInfo GetSchemaAttribute(Guid classID, string expression)
            {
                lock (_padlock)
                {
                    Dictionary<Guid, Dictionary<string, SPSAttributeInfo>> cc = (Dictionary<Guid, Dictionary<string, SPSAttributeInfo>>)HttpRuntime.Cache[_keyCG];
                    if (cc == null || !cc.ContainsKey(classID) || !cc[classID].ContainsKey(expression))
                        return null;
                    return cc[classID][expression];
                }
            }

            /// <summary>
            /// Stores attribute information in shared collection (among users)
            /// There is no need to clean inside because if object removed from metapass, there is no schemaID known, so no way decide and remove it automatically.
            /// Needs to kill explicitly
            /// </summary>
            /// <param name="classID"></param>
            /// <param name="expression"></param>
            /// <param name="attribute"></param>
            public static void AddSchemaAttribute(Guid classID, string expression, SPSAttributeInfo attribute)
            {
                lock (_padlock)
                {
                    Dictionary<Guid, Dictionary<string, SPSAttributeInfo>> cc = (Dictionary<Guid, Dictionary<string, SPSAttributeInfo>>)HttpRuntime.Cache[_keyCG];
                    Dictionary<string, SPSAttributeInfo> th = null;

                    // The collection is created on first write without expiration and marked not
                    // removable, so it stays until entries are deleted explicitly.
                    if (cc == null) HttpRuntime.Cache.Add(_keyCG, cc = new Dictionary<Guid, Dictionary<string, SPSAttributeInfo>>(), null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
                    if (cc.ContainsKey(classID)) th = cc[classID];
                    else cc[classID] = th = new Dictionary<string, SPSAttributeInfo>();
                    // An existing entry is replaced only when the new info is not Equal to it.
                    if (!th.ContainsKey(expression) || !th[expression].Equals(attribute)) th[expression] = attribute;
                }
            }


            public static void DeleteSchemaAttribute(Guid classID)
            {
                // Deletes the class's expressions from the current culture's collection only.
                DeleteSchemaAttribute(classID, _keyCG);
            }


            private static void DeleteSchemaAttribute(Guid classID, string key)
            {
                lock (_padlock)
                {
                    // The whole per-class dictionary is removed, so every expression of that class
                    // is resolved again on the next lookup.
                    Dictionary<Guid, Dictionary<string, SPSAttributeInfo>> cc = (Dictionary<Guid, Dictionary<string, SPSAttributeInfo>>)HttpRuntime.Cache[key];
                    if (cc != null && cc.ContainsKey(classID))
                        cc.Remove(classID);
                }
            }

            public static void DeleteSchemaAttributeAllCultures(Guid classID)
            {
                // Walks every cache entry and clears the class from each key that starts with the
                // base key. Each removal takes the lock on its own, but the enumeration does not
                // hold it.
                IDictionaryEnumerator ide = HttpRuntime.Cache.GetEnumerator();
                while (ide.MoveNext())
                    if (ide.Key.ToString().StartsWith(KeyCG))
                        DeleteSchemaAttribute(classID, ide.Key.ToString());
            }

        }

        /// <summary>
        /// Class for internal cache control mechanism for complex structure objects.
        /// Complex means not List<ID,Name> as Picup or Colors, but in form List<ID, Object(complex structure)>
        /// </summary>
        internal class ComplexCacheManager<H, V> where H : IDictionary<Guid, V>, new()
        {
            /// <summary>
            /// A static field in a generic class is separate for each type-argument combination, so
            /// each closed cache type has its own lock.
            /// </summary>
            static readonly object _padlock = new object();
            /// <summary>
            /// Appends the current UI culture name, for example CG-GridLayoutClass-en-US.
            /// </summary>
            private static string BuildKeyCGCulture(string KeyCG)
            {
                return string.Format("{0}-{1}", KeyCG, System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            }
            /// <summary>
            /// Returns the object with specified GUID, returns null if object id not found
            /// </summary>
            /// <param name="collectionKey"></param>
            /// <param name="id"></param>
            /// <returns></returns>
            public static V GetValue(string collectionKey, Guid id)
            {
                // Returns default(V), which is null for class types, when the culture collection
                // or the ID is missing.
                lock (_padlock)
                {
                    H cc = (H)HttpRuntime.Cache[BuildKeyCGCulture(collectionKey)];
                    if (cc == null || !cc.ContainsKey(id))
                        return default(V);
                    return cc[id];
                }
            }

            /// <summary>
            /// Stores complex objects inside shared collection (for all users)
            /// </summary>
            /// <param name="collectionKey"></param>
            /// <param name="id"></param>
            /// <param name="value"></param>
            public static void SetValue(string collectionKey, Guid id, V value)
            {
                // Creates the culture collection on first use and stores the value under the ID.
                lock (_padlock)
                {
                    string key = BuildKeyCGCulture(collectionKey);
                    H cc = (H)HttpRuntime.Cache[key];

                    //if the value is not in the cache or the cache is empty so add it to the cache
                    if (cc == null)
                        HttpRuntime.Cache.Add(key, cc = new H(), null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);

                    // An entry is replaced only when the new value is not Equal to the stored one.
                    if (!cc.ContainsKey(id) || !cc[id].Equals(value))
                        cc[id] = value;
                }
            }


            /// <summary>
            /// Removes the object with specified id from specified shared collection (for all users)
            /// </summary>
            /// <param name="collectionKey"></param>
            /// <param name="id"></param>
            public static bool Delete(string collectionKey, Guid id)
            {
                // The collection is read before the lock is taken, and only the check and the
                // removal run under it. It returns whether an entry was removed.
                H cc = (H)HttpRuntime.Cache[BuildKeyCGCulture(collectionKey)];

                lock (_padlock)
                {
                    if (cc != null && cc.ContainsKey(id))
                        return cc.Remove(id);
                }
                return false;
            }

            /// <summary>
            /// Removes the object with specified id from specified shared collection (for all users)
            /// </summary>
            /// <param name="collectionKey"></param>
            /// <param name="id"></param>
            public static void DeleteAllCultures(string collectionKey, Guid id)
            {
                // Removes the ID from every cache entry whose key starts with the collection key.
                // For example the key CG-GridLayoutClass covers both its en-US and de-DE
                // collections.
                lock (_padlock)
                {
                    IDictionaryEnumerator ide = HttpRuntime.Cache.GetEnumerator();
                    while (ide.MoveNext())
                    {
                        if (ide.Key.ToString().StartsWith(collectionKey))
                        {
                            H cc = (H)HttpRuntime.Cache[ide.Key.ToString()];
                            if (cc != null && cc.ContainsKey(id))
                                cc.Remove(id);
                        }
                    }
                }
            }


            /// <summary>
            /// Removes the collection with specified key from shared memory (for all users)
            /// </summary>
            /// <param name="collectionKey"></param>
            public static object Clear(string collectionKey)
            {
                // Drops the current culture's whole collection and returns the removed object, or
                // null when none existed.
                lock (_padlock)
                {
                    return HttpRuntime.Cache.Remove(BuildKeyCGCulture(collectionKey));
                }
            }

            /// <summary>
            /// Removes the collection with specified key from shared memory (for all users)
            /// </summary>
            /// <param name="collectionKey"></param>
            public static void ClearAllCultures(string collectionKey)
            {
                // Drops the whole collection for every culture whose key starts with the
                // collection key.
                lock (_padlock)
                {
                    IDictionaryEnumerator ide = HttpRuntime.Cache.GetEnumerator();
                    while (ide.MoveNext())
                    {
                        if (ide.Key.ToString().StartsWith(collectionKey))
                            HttpRuntime.Cache.Remove(ide.Key.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Using shared cache for remember the information about GridLayouts
        /// </summary>
        private class GridLayoutStore : ComplexCacheManager<Dictionary<Guid, GridLayoutInfo>, GridLayoutInfo>
        {
        }
    }
}
