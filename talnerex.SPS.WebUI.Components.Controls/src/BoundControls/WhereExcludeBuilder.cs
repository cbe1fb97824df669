using System;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// This class is a helper class that helps with building of  Exclude SPSReaderAttribute expression for asql.
    /// </summary>
    [Serializable]
    public class WhereExcludeBuilder
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private WhereExcludeBuilder()
        {
            _columnOptions = null;

            // The unit of work is created here so it is never null, even before any relation is
            // registered.
            _temporaryRelationObjects = new RelationObjectsUnitOfWork();
        }

        /// <summary>
        /// Constructor. Expectes <see cref="Guid"/> of the object and <see cref="SPSReaderAttribute"/>.
        /// </summary> 
        public WhereExcludeBuilder(Guid objectID, talnerex.SPS.DataLayer.SPSReaderAttribute attribute, ColumnOptions columnOptions) : this()
        {
            _objectID = objectID;

            _attribute = attribute;

            _referencedClassName = attribute != null ? attribute.ReferencedClassName : null;
            _referencedAttributeName = attribute != null ? attribute.ReferencedAttributeName : null;

            _columnOptions = columnOptions;

        }

        private readonly RelationObjectsUnitOfWork _temporaryRelationObjects;
        /// <summary>
        /// This field is skipped by serialization, so after deserialization Attribute is null;
        /// the referenced names needed by BuildExcludeExpression are kept in separate fields.
        /// </summary>
        [NonSerialized]
        private readonly talnerex.SPS.DataLayer.SPSReaderAttribute _attribute;
        private readonly string _referencedClassName;
        private readonly string _referencedAttributeName;
        private readonly ColumnOptions _columnOptions;
        private readonly Guid _objectID;
        string _whereExcludeExpression;
        string _allowedTypesWhereExpression;
        
        /// <summary>
        /// Gets attribute <see cref="SPSReaderAttribute"/>.
        /// </summary> 
        public talnerex.SPS.DataLayer.SPSReaderAttribute Attribute
        {
            get { return _attribute; }
        }

        /// <summary>
        /// Gets or sets asql expression containing 'Exclude' conditions.
        /// </summary>
        public string WhereExcludeExpression
        {
            get { return _whereExcludeExpression; }

            set { _whereExcludeExpression = value; }
        }

        /// <summary>
        /// Gets or sets asql expression restricting the allowed object types.
        /// </summary>
        public string AllowedTypesWhereExpression
        {
            get { return _allowedTypesWhereExpression; }

            set { _allowedTypesWhereExpression = value; }
        }


        /// <summary>
        /// Gets unitOfWork containing temporary objects.
        /// </summary>
        public RelationObjectsUnitOfWork TemporaryRelationObjects
        {
            get{ return _temporaryRelationObjects; }
        }

        /// <summary>
        /// Builds asql 'Exclude' expression according to object's company and added or deleted temporary objects.
        /// </summary> 
        public void BuildExcludeExpression()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The allowed-types filter is recomputed on every build, so changes to AllowedTypes
            // take effect the next time this runs.
            this._allowedTypesWhereExpression = this.GetAllowedTypesWhereExpression();
            if (!string.IsNullOrEmpty(this._allowedTypesWhereExpression))
            {
                stringBuilder.Append(this._allowedTypesWhereExpression);
            }
            // _columnOptions is dereferenced here without a null check, unlike
            // GetAllowedTypesWhereExpression, so this method expects column options to be
            // supplied.
            if (this._columnOptions.HasExcludeLogics)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(" AND ");
                }
                // The doubled braces survive formatting as literal {0} and {1}, so the deleted and
                // added fragments end up inside the string with placeholders still present; the
                // caller fills them later.
                stringBuilder.AppendFormat("(ID NOT IN SUBQUERY({0} AS RC, RC.ID, RC.{1}.[Expression-ObjectID] = '{2}' {3} {{0}}) {4} {{1}})",
                                                        this._referencedClassName, 
                                                        this._referencedAttributeName, 
                                                        this._objectID, 
                                                        this._temporaryRelationObjects.GetDeletedASQLExpression(), 
                                                        this._temporaryRelationObjects.GetAddedASQLExpression(this._referencedClassName));
            }
            // When there are no allowed types and no exclude logics, the result is an empty string
            // rather than null.
            this._whereExcludeExpression = stringBuilder.ToString();
        }

        /// <summary>
        /// Registeres removing relation.
        /// </summary> 
        public void Delete(Guid relatedObject)
        {
            // Unlike Add, an empty Guid is passed straight through to the unit of work.
            _temporaryRelationObjects.RegisterRemoved(relatedObject);
        }

        /// <summary>
        /// Registeres new relation.
        /// </summary> 
        public void Add(Guid relatedObject)
        {
            // Empty Guids are ignored so that a blank picker selection does not register a
            // relation.
            if (relatedObject != Guid.Empty)
                _temporaryRelationObjects.RegisterNew(relatedObject);
        }

        /// <summary>
        /// Returns null when no allowed types are configured; the caller then adds no type
        /// restriction.
        /// </summary>
        private string GetAllowedTypesWhereExpression()
        {
            if (this._columnOptions == null || string.IsNullOrEmpty(this._columnOptions.AllowedTypes))
                return null;
            // For AllowedTypes "A,,B" the empty entry is dropped and the condition is built from
            // the type IDs of A and B.
            return string.Format("(T(SPSCommonClassBase).ID IS NOT NULL AND {0})",
                AsqlHelper.BuildInCondition("T(SPSCommonClassBase).TypeID",
                        this._columnOptions.AllowedTypes.Split(new char[1]
                {
                  ','
                }, StringSplitOptions.RemoveEmptyEntries)
                        .Select<string, Guid>(name => SPSDataEngineSchemaReader.TypeGetIDFromName(name))));
        }
    }
}
