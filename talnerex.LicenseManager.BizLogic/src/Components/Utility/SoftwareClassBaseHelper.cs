/*
 * Compares a software object of the SPSSoftwareClassBase class with a software template and brings
 * it in line with that template. The comparison covers a fixed set of attributes, four relation
 * kinds (suite includes / included into suite, downgrade to / from) and one multi-fragment mapping
 * of executable rows. The diff methods read the software and the template and return change sets:
 * a NameValueCollection, RelationChanges or MultiFragmentChanges. Update then applies a
 * SoftwareChanges object in a fixed order: relations first, then attributes, then inserted
 * fragments. Relation diffs also query the data layer for softwares that are linked to the
 * template and share the same OU, filtered by auto-sync flags and configuration.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.LicenseManager.BizLogic.Components.Utility.Helper;

namespace talnerex.LicenseManager.BizLogic.Components.Utility
{
    /// <summary>
    /// The constructor is private and the only instance is the static Instance field, so all
    /// callers share one set of attribute, relation and multi-fragment definitions.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SoftwareClassBaseHelper : ClassBaseHelper<SoftwareClassBaseHelper.SoftwareAttributeCollection, SoftwareClassBaseHelper.SoftwareRelationCollection>
    {
        /// <summary>
        /// Holds the executable multi-fragment mapping; it is exposed through MuliFragments and
        /// walked by the three multi-fragment methods below.
        /// </summary>
        private readonly MultiFragmentsCollection _multiFragmentCollection = new MultiFragmentsCollection();

        private SoftwareClassBaseHelper()
            : base("SPSSoftwareClassBase")
        {
        }

        public static SoftwareClassBaseHelper Instance = new SoftwareClassBaseHelper();

        [ExcludeFromCodeCoverage]
	    public class SoftwareAttributeCollection : AttributeCollection
	    {
            /// <summary>
            /// Marks attributes that can read their counterpart value from a template;
            /// GetDifferencesFromTemplate skips any attribute without it.
            /// </summary>
            private interface ISoftwareAttribute
            {
                object GetTemplateValue(SPSObject template);
            }

	        /// <summary>
	        /// Registers six attributes. LicenseModel and ProductGroup read the template column of
	        /// the same name, Manufacturer reads the template's Publisher column, and Name and
	        /// ProductFamily carry length limits of 100 and 150.
	        /// </summary>
	        public SoftwareAttributeCollection()
	        {
				AddAttribute(new SoftwareStringAttribute("Name", 100));
                AddAttribute(new SoftwareVersionAttribute());
                AddAttribute(new SoftwareStringAttribute("ProductFamily", 150));
                AddAttribute(new SoftwareLicenseModelAttribute());
                AddAttribute(new SoftwareManufacturerAttribute());
                AddAttribute(new SoftwareAttribute("ProductGroup"));
	        }

            public SoftwareStringAttribute Name
            {
                get { return GetAttribute<SoftwareStringAttribute>("Name"); }
            }

	        public SoftwareVersionAttribute Version
            {
                get { return GetAttribute<SoftwareVersionAttribute>("Version"); }
            }

            public SoftwareStringAttribute PID
            {
                get { return GetAttribute<SoftwareStringAttribute>("PID"); }
            }

            public SoftwareStringAttribute ProductFamily
            {
                get { return GetAttribute<SoftwareStringAttribute>("ProductFamily"); }
            }

            public SoftwareLicenseModelAttribute LicenseModel
            {
                get { return GetAttribute<SoftwareLicenseModelAttribute>("LicenseModel"); }
            }

            public SoftwareManufacturerAttribute Manufacturer
            {
                get { return GetAttribute<SoftwareManufacturerAttribute>("Manufacturer"); }
            }

            public SoftwareAttribute ProductGroup
            {
                get { return GetAttribute<SoftwareAttribute>("ProductGroup"); }
            }
	        
						
						/// <summary>
						/// Compares each template-aware attribute's value on the software with the
						/// template's value and, for every mismatch, records the template value
						/// under the attribute name. The result is shaped for UpdateAttributes, so
						/// applying it makes the software match the template. Example: software
						/// Version "2.0" against template "2.1" yields Version=2.1. Values are
						/// compared with object.Equals on the raw values.
						/// </summary>
						public NameValueCollection GetDifferencesFromTemplate(SPSObject software, SPSObject softwareTemplate)
	        {
	            var result = new NameValueCollection();

				foreach(var attribute in _attributes)
				{
				    var sAttribute = attribute as ISoftwareAttribute;
				    // All six registered attributes implement the interface, so this skip only
				    // affects attributes added later through AddAttribute.
				    if (sAttribute == null) continue;
                    
                    var value = attribute.GetValue(software);
                    var templateValue = sAttribute.GetTemplateValue(softwareTemplate);

                    if (!value.Equals(templateValue))
                    {
                        result.Add(attribute.Name, sAttribute.GetTemplateValue(softwareTemplate));
                    }
                }

                return result;
            }


            /// <summary>
            /// String attribute of SPSSoftwareClassBase with a length limit; its template value
            /// comes from the same-named column of the LISSoftwareProductClassBase fragment.
            /// </summary>
            public class SoftwareStringAttribute : StringAttributeBase, ISoftwareAttribute
            {
                public SoftwareStringAttribute(string name, int length) :
                    base("SPSSoftwareClassBase", name, length)
                    {}

                public virtual object GetTemplateValue(SPSObject template)
                {
                    return template["LISSoftwareProductClassBase"][Name];
                }
            }

            public class SoftwareAttribute : AttributeBase, ISoftwareAttribute
            {
                public SoftwareAttribute(string name) :
                    base("SPSSoftwareClassBase", name)
                    {}

                public virtual object GetTemplateValue(SPSObject template)
                {
                    return template["LISSoftwareProductClassBase"][Name];
                }
            }

            /// <summary>
            /// Blank or missing input is stored as the default version, and the NonSpecificVersion
            /// flag is kept in step with whatever value is stored.
            /// </summary>
            public class SoftwareVersionAttribute : SoftwareStringAttribute
            {
                private const string DefaultSoftwareVersion = "Non-specific";

                public SoftwareVersionAttribute()
                    : base("Version", 100) { }

                public override void Update(SPSObject spsObject, object value)
                {
                    // Parses the incoming value with the default as the fallback, then truncates
                    // it to the attribute's Length.
                    string version = talnerex.SPS.Utility.ConvertHelper.TruncateString(Valnonex.Common.ConvertHelper.ParseString(value, DefaultSoftwareVersion), Length);
                    // An empty result after parsing and truncation also falls back to the default.
                    version = version.Length > 0 ? version : DefaultSoftwareVersion;

                    DataLayerHelper.SetField(spsObject["SPSSoftwareClassBase"], "Version", version);
                    // The comparison ignores case: an incoming "non-specific" is stored as given
                    // but still sets NonSpecificVersion to true, as does any blank input.
                    bool isNonSecific = String.Compare(version, DefaultSoftwareVersion, StringComparison.InvariantCultureIgnoreCase) == 0;
                    spsObject["SPSSoftwareClassBase"]["NonSpecificVersion"] = isNonSecific;
                }
            }

            public class SoftwareManufacturerAttribute : SoftwareAttribute
            {
                public SoftwareManufacturerAttribute() : base("Manufacturer"){}

                /// <summary>
                /// The name differs between the two classes: the template keeps the manufacturer in
                /// its Publisher column.
                /// </summary>
                public override object GetTemplateValue(SPSObject template)
                {
                    return template["LISSoftwareProductClassBase"]["Publisher"];
                }
            }

            public class SoftwareLicenseModelAttribute : SoftwareAttribute
            {
                /// <summary>
                /// Keeps the inherited same-name template lookup, so it reads the template's
                /// LicenseModel column.
                /// </summary>
                public SoftwareLicenseModelAttribute() : base("LicenseModel"){}
            }
	    }

	    /// <summary>
	    /// Registers the four relation kinds; each property below fetches one of them by its
	    /// concrete type.
	    /// </summary>
	    public class SoftwareRelationCollection : RelationCollection
		{
			public SoftwareRelationCollection()
			{
                AddRelation(new SoftwareSuiteIncludesRelation());
                AddRelation(new SoftwareIncludedIntoSuiteRelation());
				AddRelation(new SoftwareDowngradeToRelation());
                AddRelation(new SoftwareDowngradeFromRelation());
			} 
            
            public SoftwareRelation SuiteIncludesRelation
            {
                get { return GetRelationByType<SoftwareSuiteIncludesRelation>(); }
            }

	        public SoftwareRelation IncludedIntoSuiteRelation
	        {
                get { return GetRelationByType<SoftwareIncludedIntoSuiteRelation>(); }
	        }

	        public SoftwareRelation DowngradeToRelation
            {
                get { return GetRelationByType<SoftwareDowngradeToRelation>(); }
            }

	        public SoftwareRelation DowngradeFromRelation
            {
                get { return GetRelationByType<SoftwareDowngradeFromRelation>(); }
            }
	        
			#region Nested type: SoftwareRelation

			/// <summary>
			/// Base for software relations: compares the software's current related IDs with the
			/// IDs of softwares linked to the template, both filtered by auto-sync settings.
			/// </summary>
			public class SoftwareRelation : RelationBase
			{
				protected SoftwareRelation(string relationName) :
					base("SPSSoftwareClassBase", relationName)
				{}

				public virtual RelationChanges GetDifferencesFromTemplate(SPSObject software, SPSObject softwareTemplate, bool forceSync = false)
				{
				    // The software's OU value scopes the template query to softwares with the same
				    // OU.
				    var ownership = ConvertHelper.ParseGuid(software["SPSCommonClassBase"]["OU"]);

				    // RelationChanges receives the current IDs first and the template-derived IDs
				    // second.
				    return new RelationChanges(
				        GetRelatedIds(software, forceSync),
				        GetTemplateRelatedIds(softwareTemplate.ObjectID, ownership, RelationName, OpositeRelationName, forceSync));
				}

                /// <summary>
                /// Loads at most one ID (TopClause 1), so the row count is 0 or 1, and true means a
                /// matching link to the template exists.
                /// </summary>
                protected bool TemplateRelationExists(Guid templateObjId, string relationName, string opositeRelationName,Guid relationClassId)
                {
                    var rep = new FragmentRequestReport(relationClassId, "ID");
                    rep.TopClause = 1;
                    rep.Where = string.Format("{0}.ID IS NOT NULL AND {1}.[Expression-ObjectID]='{2}'", relationName, opositeRelationName, templateObjId);
                    rep.Load();
                    return rep.DataSet.Tables[rep.SelectTableName].Rows.Count == 1;
                }

                /// <summary>
                /// Finds softwares with the given OU whose template link, through
                /// opositeRelationName, points at templateObjId. A row is kept if its own
                /// LISAutoSync is true, global LIS synchronization is on, or forceSync is set. True
                /// is the fallback passed to ParseBool for the AutoSync column. Example: with sync
                /// off and forceSync false, an AutoSync=false row is dropped.
                /// </summary>
                protected ArrayList GetTemplateRelatedIds(Guid templateObjId, Guid ownership, string relationName, string opositeRelationName, bool forceSync = false)
	            {
	                var enableSync = GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableLISSynchronization;
	                var softwares = new FragmentRequestReport(DataSchemaHelper.SPSSoftwareClassBaseId,
                        "ID AS SoftwareID, LISAutoSync AS AutoSync");

	                softwares.Where = String.Format("T(SpsCommonClassBase).OU = '{2}' AND Template.{1}.[Expression-ObjectID] = '{0}'",
	                    templateObjId,
	                    opositeRelationName,
                        ownership);

                    softwares.Load();

                    var ids = new ArrayList();
                    var dataTable = softwares.DataSet.Tables[softwares.SelectTableName];
                    foreach(DataRow row in dataTable.Rows)
                    {
                        var autoSync = ConvertHelper.ParseBool(row["AutoSync"], true);
                        // Any one of the three flags is enough; global sync or forceSync keeps
                        // every row.
                        if (autoSync || enableSync || forceSync)
                        {
                            // DataRow falls back to a case-insensitive column lookup, so
                            // "SoftwareId" finds the "SoftwareID" alias.
                            var id = (Guid)row["SoftwareId"];
                            ids.Add(id);
                        }
                    }

                    return ids;
                }

                /// <summary>
                /// Returns the software's current related IDs for this relation. With global LIS
                /// synchronization on, the list is returned as loaded. Otherwise it is reloaded and
                /// narrowed to softwares whose LISAutoSync is true, or kept whole when forceSync is
                /// set. An empty list skips the query.
                /// </summary>
                public override ArrayList GetRelatedIds(SPSObject spsObject, bool forceSync = false)
                {
                    var result = spsObject.Related[ClassName, RelationName].GetRef();

                    if (result.Count > 0)
                    {
                        if (!GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.EnableLISSynchronization)
                        {
                            var idList = new List<Guid>();
                            foreach (Guid id in result)
                            {
                                idList.Add(id);
                            }

                            var softwares = new FragmentRequestReport(DataSchemaHelper.SPSSoftwareClassBaseId,
                                "ID AS SoftwareID, LISAutoSync AS AutoSync");

                            // Loads all related IDs in one query through an IN condition.
                            softwares.Where = DataLayerHelper.BuildInCondition<Guid>("ID",idList);
                            softwares.Load();

                            // Replaces the reference list, so any ID with no row in the query
                            // result, or with AutoSync false and no forceSync, is dropped.
                            result = new ArrayList();
                            var dataTable = softwares.DataSet.Tables[softwares.SelectTableName];
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var autoSync = ConvertHelper.ParseBool(row["AutoSync"], true);
                                if (autoSync || forceSync)
                                {
                                    var id = (Guid) row["SoftwareId"];
                                    result.Add(id);
                                }
                            }
                        }
                    }

                    return result; 
                }
			}
		
			#endregion

			#region Nested type: SoftwareSuiteRelation

			/// <summary>
			/// Both suite directions use the same RelationClassName and differ only in their
			/// relation names.
			/// </summary>
			private class SoftwareSuiteRelation : SoftwareRelation
			{
				protected SoftwareSuiteRelation(string relationName) :
					base(relationName)
					{
                	    RelationClassName = "SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase";
					}
			}
			#endregion

            #region Nested type: SoftwareDowngradeRelation

            /// <summary>
            /// Downgrade relations use their own relation class, whose name ends in a trailing 0
            /// and so differs from the suite one.
            /// </summary>
            private class SoftwareDowngradeRelation : SoftwareRelation
            {
                protected SoftwareDowngradeRelation(string relationName) :
                    base(relationName)
                    {
                        RelationClassName = "SchemaRelation-LISSoftwareProductClassBase2LISSoftwareProductClassBase0";
                    }
            }
            #endregion

			#region Nested type: SoftwareSuiteIncludesRelation

			/// <summary>
			/// Suite-to-member direction; its opposite is IncludedIntoSuiteByTheUser.
			/// </summary>
			private class SoftwareSuiteIncludesRelation : SoftwareSuiteRelation
			{
				public const string Name = "SuiteSoftwareByTheUser";
				public SoftwareSuiteIncludesRelation()
					: base("SuiteSoftwareByTheUser")
				{
					OpositeRelationName = "IncludedIntoSuiteByTheUser";
				}

                /// <summary>
                /// Queries the template with the template-side names SuiteSoftware /
                /// IncludedIntoSuite, while the software side keeps the ByTheUser relation names.
                /// </summary>
                public override RelationChanges GetDifferencesFromTemplate(SPSObject software, SPSObject softwareTemplate, bool forceSync = false)
				{
                    var ownership = ConvertHelper.ParseGuid(software["SPSCommonClassBase"]["OU"]);

				    return new RelationChanges(
                        GetRelatedIds(software, forceSync),
                        GetTemplateRelatedIds(softwareTemplate.ObjectID, ownership, "SuiteSoftware", "IncludedIntoSuite", forceSync));
				}
			}

		    #endregion

			#region Nested type: SoftwareIncludedIntoSuiteRelation

			private class SoftwareIncludedIntoSuiteRelation : SoftwareSuiteRelation
			{
				public const string Name = "IncludedIntoSuiteByTheUser";
				public SoftwareIncludedIntoSuiteRelation()
					: base("IncludedIntoSuiteByTheUser")
				{
					OpositeRelationName = "SuiteSoftwareByTheUser";
				}

                /// <summary>
                /// Mirrors the suite-includes override, with the template-side names swapped.
                /// </summary>
                public override RelationChanges GetDifferencesFromTemplate(SPSObject software, SPSObject softwareTemplate, bool forceSync = false)
				{
                    var ownership = ConvertHelper.ParseGuid(software["SPSCommonClassBase"]["OU"]);

				    return new RelationChanges(
                        GetRelatedIds(software, forceSync),
                        GetTemplateRelatedIds(softwareTemplate.ObjectID, ownership, "IncludedIntoSuite", "SuiteSoftware", forceSync));
				}
			}

		    #endregion

            #region Nested type: SoftwareDowngradeToRelation

            /// <summary>
            /// Keeps the base diff, so the template is queried with the same relation names as the
            /// software: LicensesValidFor and LicensesValidFrom.
            /// </summary>
            private class SoftwareDowngradeToRelation : SoftwareDowngradeRelation
		    {
                public const string Name = "LicensesValidFor";
                public SoftwareDowngradeToRelation()
                    : base("LicensesValidFor")
                {
                    OpositeRelationName = "LicensesValidFrom";
                }
		    }

		    #endregion

            #region Nested type: SoftwareDowngradeFromRelation

            private class SoftwareDowngradeFromRelation : SoftwareDowngradeRelation
            {
                public const string Name = "LicensesValidFrom";
                public SoftwareDowngradeFromRelation()
                    : base("LicensesValidFrom")
                {
                    OpositeRelationName = "LicensesValidFor";
                }
            }

            #endregion
		}


        /// <summary>
        /// Returns the collection's list itself, so anything added through it affects every later
        /// diff and insert.
        /// </summary>
        public List<MultiFragment> MuliFragments { get { return _multiFragmentCollection.MultiFragments; } }

        #region Nested type: MultiFragmentsCollection

        /// <summary>
        /// Maps a software fragment class to a template fragment class through column pairs:
        /// AttributeName1 is the software column and AttributeName2 the template column.
        /// </summary>
        public class MultiFragmentsCollection
        {
            public List<MultiFragment> MultiFragments { get; } = new List<MultiFragment>();

            public MultiFragmentsCollection()
            {
                // Default mapping: executables on the software side are matched to template
                // executables by file name (Executable↔FileName) and file version
                // (Version↔FileVersion).
                this.Add(new MultiFragment("SPSApplicationUsageClassExecutable", "LISSoftwareProductClassExecutable",
                    new List<AttributePair>()
                    {
                        new AttributePair("Executable", "FileName"),
                        new AttributePair("Version", "FileVersion"),
                    }));
            }            

            public void Add(MultiFragment mf)
            {
                // Null mappings are ignored.
                if (mf != null)
                {
                    MultiFragments.Add(mf);
                }
            }
        }

        #endregion

        /// <summary>
        /// For each mapping, finds template fragment rows that have no software fragment row with
        /// equal values in every paired column. Each such row is recorded by template row ID as a
        /// dictionary of software column to value. Example: a template row FileName=a.exe,
        /// FileVersion=1.0 with no software row matching Executable='a.exe' AND Version='1.0' is
        /// reported. Fragment classes with no missing rows are left out of the result.
        /// </summary>
        public MultiFragmentChanges GetDifferencesFromTemplateForMultiFragments(SPSObject software, SPSObject softwareTemplate)
		{
		    var result = new MultiFragmentChanges();

            foreach (var attribute in _multiFragmentCollection.MultiFragments)
            {
                var s_table = software.ClassTable[attribute.SoftwareFragment];
                var t_table = softwareTemplate.ClassTable[attribute.TemplateFragment];
                var attributes = new Dictionary<Guid, Dictionary<string, object>>();

                // Builds a DataTable.Select filter with one numbered placeholder per pair, e.g.
                // "Executable='{0}' AND Version='{1}' AND ".
                string condition = "";
                var conditionIndex = 0;
                foreach (var ap in attribute.AttributePairs)
                {
                    condition = condition + ap.AttributeName1 + "='{" + conditionIndex + "}' AND ";
                    conditionIndex++;
                }

                // Cuts the trailing " AND " (5 characters); a mapping needs at least one pair, or
                // Substring throws.
                condition = condition.Substring(0, condition.Length - 5);

                foreach (DataRow row in t_table.Rows)
                {
                    var rowValues = new List<Object>();
                    var tRow = new Dictionary<string, object>();
                    foreach (var ap in attribute.AttributePairs)
                    {
                        // Single quotes in string values are doubled so the value fits inside the
                        // quoted filter literal; values of other types are formatted as they are.
                        if (t_table.Columns[ap.AttributeName2].DataType == typeof(string))
                        {
                            Object adaptedValue = row[ap.AttributeName2].ToString().Replace("'", "''");
                            rowValues.Add(adaptedValue);
                        }
                        else
                        {
                            rowValues.Add(row[ap.AttributeName2]);
                        }

                        // The unescaped value is kept, keyed by the software column name, for
                        // InsertMultiFragment to copy.
                        tRow[ap.AttributeName1] = row[ap.AttributeName2];
                    }

                    var filter = String.Format(condition, rowValues.ToArray());
                    // Select runs on the software's in-memory fragment table, not against the data
                    // layer.
                    var matches = s_table.Select(filter);
                    if (matches.Length == 0)
                    {
                        attributes[ConvertHelper.ParseGuid(row["ID"])] = tRow;
                    }
                }

                if (attributes.Count > 0)
                {
                    result[attribute.TemplateFragment] = attributes;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the same change shape as the template diff, but for the given fragment row IDs of
        /// fragmentClassName loaded from the data layer, with no comparison against a software.
        /// Returns an empty result when no mapping has that template fragment class.
        /// </summary>
        public MultiFragmentChanges PrepareDifferenesFromTemplateForMultiFragments(string fragmentClassName, Guid[] fragemtIds)
        {
            var mfc = new MultiFragmentChanges();

            var multiFragment = _multiFragmentCollection.MultiFragments.Find(
                f => f.TemplateFragment == fragmentClassName);

            if (multiFragment != null)
            {
                // Loads the ID and the mapping's select columns for the given IDs only.
                var result = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName(fragmentClassName),
                    "ID AS ID," + multiFragment.SelectColumns,
                    DataLayerHelper.BuildInCondition("[ID]", fragemtIds));

                var attributes = new Dictionary<Guid, Dictionary<string, object>>();


                foreach (DataRow row in result.Rows)
                {
                    var rowValues = new List<Object>();
                    var tRow = new Dictionary<string, object>();
                    foreach (var ap in multiFragment.AttributePairs)
                    {
                        if (result.Columns[ap.AttributeName2].DataType == typeof(string))
                        {
                            Object adaptedValue = row[ap.AttributeName2].ToString().Replace("'", "''");
                            rowValues.Add(adaptedValue);
                        }
                        else
                        {
                            rowValues.Add(row[ap.AttributeName2]);
                        }

                        tRow[ap.AttributeName1] = row[ap.AttributeName2];
                    }

                    attributes[ConvertHelper.ParseGuid(row["ID"])] = tRow;
                }

                // The entry is set even when no rows were found, leaving an empty dictionary.
                mfc[fragmentClassName] = attributes;
            }

            return mfc;
        }

        /// <summary>
        /// For every mapping, creates one software fragment per recorded template row, copies each
        /// software-column value into it and adds it to the object.
        /// </summary>
        public void InsertMultiFragment(SPSObject spsObject, MultiFragmentChanges changes)
        {
            // An empty change set inserts nothing.
            if (changes.Count > 0)
            {
                var multiFragments = _multiFragmentCollection.MultiFragments;
                foreach (var multiFragment in multiFragments)
                {
                    var fragment = changes[multiFragment.TemplateFragment];
                    foreach (var attributes in fragment.Values)
                    {
                        var softwareFragment = spsObject.CreateFragment(multiFragment.SoftwareFragment);
                        foreach (var attr in attributes)
                        {
                            softwareFragment[attr.Key] = attr.Value;
                        }
                        spsObject.AddFragment(multiFragment.SoftwareFragment, softwareFragment);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a change set in order: the four relation updates, then the attributes, then the
        /// new multi-fragment rows. A null Attributes set is skipped by UpdateAttributes.
        /// </summary>
        public void Update(SPSObject softwareToUpdate, SoftwareChanges changes)
		{
            Relations.DowngradeFromRelation.UpdateRelations(softwareToUpdate, changes.DowngradeFrom);
            Relations.DowngradeToRelation.UpdateRelations(softwareToUpdate, changes.DowngradeTo);
            Relations.SuiteIncludesRelation.UpdateRelations(softwareToUpdate, changes.SuiteIncludes);
			Relations.IncludedIntoSuiteRelation.UpdateRelations(softwareToUpdate, changes.IncludedIntoSuite);
			Attributes.UpdateAttributes(softwareToUpdate, changes.Attributes);
            InsertMultiFragment(softwareToUpdate, changes.MultiFragmentChangesForInsert);
		}
    }
}
