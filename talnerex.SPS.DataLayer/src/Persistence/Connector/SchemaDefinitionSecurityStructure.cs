using System;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    /// <summary>
    /// Security dimension definitions of a schema, grouped as hierarchy, list relation and scalar
    /// value dimensions, plus the read and deny view lists.
    /// </summary>
    internal class SchemaDefinitionSecurityStructure
    {
        /// <summary>
        /// The three dimension lists stay null until they are assigned through their internal
        /// setters, while the view dictionaries are created empty with the instance.
        /// </summary>
        public SchemaDefinitionSecurityStructure()
        {
        }

        /// <summary>
        /// The hierarchie dimension definitions
        /// </summary>
        public List<HierarchieDefinition> Hierarchie
        {
            get { return _hierarchie; }
            internal set { _hierarchie = value; }
        }

        /// <summary>
        /// The list relation
        /// </summary>
        public List<ListRelationDefinition> ListRelation
        {
            get { return _listRelation; }
            internal set { _listRelation = value; }
        }

        /// <summary>
        /// The scalar value definitions
        /// </summary>
        public List<ScalarValueDefinition> ScalarValue
        {
            get { return _scalarValue; }
            internal set { _scalarValue = value; }
        }

        /// <summary>
        /// The read views
        /// </summary>
        public Dictionary<string, List<string>> ReadViews
        {
            get { return _readViews; }
        }

        /// <summary>
        /// The deny views
        /// </summary>
        public Dictionary<string, List<string>> DenyViews
        {
            get { return _denyViews; }
        }

        /// <summary>
        /// Gets or sets the name of the common class table.
        /// </summary>
        public string CommonClassTableName
        {
            get { return _commonClassTableName; }
            internal set { _commonClassTableName = value; }
        }

        /// <summary>
        /// Gets or sets the common class schema identifier.
        /// </summary>
        public Guid CommonClassSchemaId
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets if the dialect has an archive schema
        /// </summary>
        public bool HasArchiveSchema
        {
            get;
            internal set;
        }

        /// <summary>
        /// These dictionaries are created with the instance and never replaced, so callers can fill
        /// them in place.
        /// </summary>
        private readonly Dictionary<string, List<string>> _readViews = new Dictionary<string, List<string>>();

        private readonly Dictionary<string, List<string>> _denyViews = new Dictionary<string, List<string>>();

        #region private fields

        private string _commonClassTableName;
        private List<HierarchieDefinition> _hierarchie;
        private List<ListRelationDefinition> _listRelation;
        private List<ScalarValueDefinition> _scalarValue;

        #endregion

        /// <summary>
        /// Common data of one security dimension: the column that stores it, its schema type, the
        /// optimized column used for security views, and the related class names on the other side
        /// and the common class side.
        /// </summary>
        public abstract class DimensionDefinition
        {
            private readonly string _column;

            private readonly Guid _schemaTypeId;

            private readonly string _optimizedColumn;

            private readonly string _otherSideClass;

            private readonly string _otherSideRelated;

            private readonly string _commonClassRelated;

            /// <summary>
            /// The default id
            /// </summary>
            public string DefaultId { get; set; }

            internal DimensionDefinition(string column, Guid schemaTypeId, string optimizedColumn, string otherSideClass, string otherSideRelated, string commonClassRelated)
            {
                _column = column;
                _schemaTypeId = schemaTypeId;
                _optimizedColumn = optimizedColumn;
                _otherSideClass = otherSideClass;
                _otherSideRelated = otherSideRelated;
                _commonClassRelated = commonClassRelated;
            }

            /// <summary>
            /// Db column where the defined dimension is stored in.
            /// </summary>
            public string Column
            {
                get { return _column; }
            }

            /// <summary>
            /// The schema type id
            /// </summary>
            public Guid SchemaTypeId
            {
                get { return _schemaTypeId; }
            }

            /// <summary>
            /// Column where the security view optimized dimension is stored in.
            /// </summary>
            public string OptimizedColumn
            {
                get { return _optimizedColumn; }
            }

            /// <summary>
            /// The other side class type
            /// </summary>
            public string OtherSideClass
            {
                get { return _otherSideClass; }
            }

            /// <summary>
            /// The other side related
            /// </summary>
            public string OtherSideRelated
            {
                get { return _otherSideRelated; }
            }

            /// <summary>
            /// The common class related
            /// </summary>
            public string CommonClassRelated
            {
                get { return _commonClassRelated; }
            }
        }

        /// <summary>
        /// A hierarchy dimension that also names the path class and the dimension class.
        /// </summary>
        public class HierarchieDefinition : DimensionDefinition
        {
            private readonly string _hierarchiePathClass;

            private readonly string _dimensionClass;

            /// <summary>
            /// The constructor parameter order differs from the base: the path class and dimension
            /// class come before optimizedColumn.
            /// </summary>
            internal HierarchieDefinition(string hierarchieColumn, Guid hierarchieSchemaTypeId, string hierarchiePathClass, string hierarchieDimensionClass,
                string optimizedColumn, string otherSideClass, string otherSideRelated, string commonClassRelated)
                : base(hierarchieColumn, hierarchieSchemaTypeId, optimizedColumn, otherSideClass, otherSideRelated, commonClassRelated)
            {
                _hierarchiePathClass = hierarchiePathClass;
                _dimensionClass = hierarchieDimensionClass;
            }

            /// <summary>
            /// The hierarchie dimension class
            /// </summary>
            public string DimensionClass
            {
                get { return _dimensionClass; }
            }

            /// <summary>
            /// The hierarchie path class
            /// </summary>
            public string HierarchiePathClass
            {
                get { return _hierarchiePathClass; }
            }
        }

        /// <summary>
        /// A list relation dimension whose values are held in a separate dimension table.
        /// </summary>
        public class ListRelationDefinition : DimensionDefinition
        {
            private readonly string _listRelationDimensionTable;

            /// <summary>
            /// The dimension table comes before schemaTypeId in this constructor, unlike the base
            /// order.
            /// </summary>
            internal ListRelationDefinition(string listRelationColumn, string listRelationDimensionTable, Guid schemaTypeId,
                string optimizedColumn, string otherSideClass, string otherSideRelated, string commonClassRelated)
                : base(listRelationColumn, schemaTypeId, optimizedColumn, otherSideClass, otherSideRelated, commonClassRelated)
            {
                _listRelationDimensionTable = listRelationDimensionTable;
            }

            /// <summary>
            /// Db table of the list relation dimension.
            /// </summary>
            public string ListRelationDimensionTable
            {
                get { return _listRelationDimensionTable; }
            }
        }

        /// <summary>
        /// This is a value type, so copies taken from the list are independent. Changing a copy
        /// does not change the stored entry, though the fields are readonly anyway.
        /// </summary>
        public struct ScalarValueDefinition
        {
            private readonly string _scalarColumn;
            private readonly Guid _scalarId;

            internal ScalarValueDefinition(string scalarColumn, Guid scalarId)
            {
                _scalarColumn = scalarColumn;
                _scalarId = scalarId;
            }

            /// <summary>
            /// Db column where the defined dimension is stored in.
            /// </summary>
            public string ScalarColumn
            {
                get { return _scalarColumn; }
            }

            /// <summary>
            /// The scalar id
            /// </summary>
            public Guid ScalarId
            {
                get { return _scalarId; }
            }
        }
    }
}
