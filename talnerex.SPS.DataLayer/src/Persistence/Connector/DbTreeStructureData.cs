/*
 * Holds the values from which tree-structure database commands are built: the root and
 * lost-and-found ids, the expressions copied from an ObjectTreeStructure, and the table and column
 * names taken from its parent-object attribute. The constructor fills only those groups. The
 * trigger, single-insert and path-stack names and their Db-prefixed counterparts start as null.
 * Each property only reads or writes its backing field, and BaseParentIdExpression alone cannot be
 * replaced after construction.
 */
using System;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    /// <summary>
    /// Helper class which stores the data named in CommandTemplatesPerDbType.DbTreeStructureData
    /// </summary>
    internal class DbTreeStructureData
    {
        #region fields

        /// <summary>
        /// The four Guid fields come unchanged from the constructor arguments; nothing here checks
        /// them against each other or against Guid.Empty.
        /// </summary>
        private Guid _rootObjectId;

        private Guid _rootAsParentId;

        private Guid _lostAndFoundObjectId;

        private Guid _lostAndFoundAsParentId;

        /// <summary>
        /// These expressions are read from the ObjectTreeStructure in the constructor; all but the
        /// readonly one can later be replaced through their internal setters.
        /// </summary>
        private BaseExpression _baseUsedInTypeCondition;

        private BaseExpression _baseToParentBaseIdExpression;

        private BaseExpression _baseToParentBaseUsedInTypeCondition;

        private BaseExpression _baseParentToChildIdExpression;

        private BaseExpression _baseParentToChildUsedInTypeCondition;

        /// <summary>
        /// Readonly: assigned once in the constructor, and its property has no setter, so unlike
        /// the other expressions it stays fixed for the object's lifetime.
        /// </summary>
        private readonly BaseExpression _baseParentIdExpression;

        /// <summary>
        /// Filled in the constructor from the name of the tree structure's parent-object attribute;
        /// the two table names below are derived from the same attribute.
        /// </summary>
        private string _parentColumnName;

        private string _baseTableName;

        private string _parentTableName;

        /// <summary>
        /// This field and the trigger, single-insert and path-stack names after it are not touched
        /// by the constructor and stay null until assigned through their properties.
        /// </summary>
        private string _pathClassTableName;

        private string _triggerInsertUpdateName;

        private string _triggerDeleteName;

        private string _triggerBaseInsertName;

        private string _singleInsertName;

        private string _updatePathStackName;

        #endregion

        #region Object related per Db

        /// <summary>
        /// Kept apart from the unprefixed names above; the constructor sets none of these, so each
        /// is null until its property is assigned.
        /// </summary>
        private string _dbTriggerInsertUpdateName;

        private string _dbTriggerBaseInsertName;

        private string _dbTriggerDeleteName;

        private string _dbSingleInsertName;

        private string _dbUpdatePathStackName;
        #endregion

        #region properties

        public BaseExpression BaseParentIdExpression => _baseParentIdExpression;

        public BaseExpression BaseParentToChildIdExpression
        {
            get => _baseParentToChildIdExpression;
            internal set => _baseParentToChildIdExpression = value;
        }

        public BaseExpression BaseParentToChildUsedInTypeCondition
        {
            get => _baseParentToChildUsedInTypeCondition;
            internal set => _baseParentToChildUsedInTypeCondition = value;
        }

        public BaseExpression BaseToParentBaseUsedInTypeCondition
        {
            get => _baseToParentBaseUsedInTypeCondition;
            internal set => _baseToParentBaseUsedInTypeCondition = value;
        }

        public Guid RootObjectId
        {
            get => _rootObjectId;
            internal set => _rootObjectId = value;
        }

        public Guid RootAsParentId
        {
            get => _rootAsParentId;
            internal set => _rootAsParentId = value;
        }

        public Guid LostAndFoundObjectId
        {
            get => _lostAndFoundObjectId;
            set => _lostAndFoundObjectId = value;
        }

        public Guid LostAndFoundAsParentId
        {
            get => _lostAndFoundAsParentId;
            set => _lostAndFoundAsParentId = value;
        }

        public BaseExpression BaseUsedInTypeCondition
        {
            get => _baseUsedInTypeCondition;
            internal set => _baseUsedInTypeCondition = value;
        }

        public BaseExpression BaseToParentBaseIdExpression
        {
            get => _baseToParentBaseIdExpression;
            internal set => _baseToParentBaseIdExpression = value;
        }

        public string ParentColumnName
        {
            get => _parentColumnName;
            internal set => _parentColumnName = value;
        }

        public string BaseTableName
        {
            get => _baseTableName;
            internal set => _baseTableName = value;
        }

        public string ParentTableName
        {
            get => _parentTableName;
            internal set => _parentTableName = value;
        }

        public string TriggerInsertUpdateName
        {
            get => _triggerInsertUpdateName;
            internal set => _triggerInsertUpdateName = value;
        }

        public string TriggerDeleteName
        {
            get => _triggerDeleteName;
            internal set => _triggerDeleteName = value;
        }

        public string TriggerBaseInsertName
        {
            get => _triggerBaseInsertName;
            set => _triggerBaseInsertName = value;
        }

        public string DbTriggerBaseInsertName
        {
            get => _dbTriggerBaseInsertName;
            internal set => _dbTriggerBaseInsertName = value;
        }

        public string SingleInsertName
        {
            get => _singleInsertName;
            internal set => _singleInsertName = value;
        }

        public string UpdatePathStackName
        {
            get => _updatePathStackName;
            internal set => _updatePathStackName = value;
        }

        public string PathClassTableName
        {
            get => _pathClassTableName;
            internal set => _pathClassTableName = value;
        }

        public string DbUpdatePathStackName
        {
            get => _dbUpdatePathStackName;
            set => _dbUpdatePathStackName = value;
        }

        public string DbSingleInsertName
        {
            get => _dbSingleInsertName;
            set => _dbSingleInsertName = value;
        }

        public string DbTriggerInsertUpdateName
        {
            get => _dbTriggerInsertUpdateName;
            set => _dbTriggerInsertUpdateName = value;
        }

        public string DbTriggerDeleteName
        {
            get => _dbTriggerDeleteName;
            set => _dbTriggerDeleteName = value;
        }

        #endregion

        #region Syntax related methods

        /// <summary>
        /// Arguments are stored without validation. treeStructure, its ParentObjectAttribute, that
        /// attribute's BelongsToSchemaObjectClass and RelationOtherSide, and their FirstTable
        /// values must all be non-null, or the member accesses below throw a
        /// NullReferenceException.
        /// </summary>
        internal DbTreeStructureData(Guid rootObjectId, Guid rootAsParentId,
                                     Guid lostAndFoundObjectId, Guid lostAndFoundAsParentId, ObjectTreeStructure treeStructure)
        {
            _rootObjectId = rootObjectId;
            _rootAsParentId = rootAsParentId;
            _lostAndFoundObjectId = lostAndFoundObjectId;
            _lostAndFoundAsParentId = lostAndFoundAsParentId;

            _baseUsedInTypeCondition = treeStructure.BaseUsedInTypeCondition;
            _baseToParentBaseIdExpression = treeStructure.BaseToParentBaseIdExpression;
            // The tree structure's ...UsedInTypeExpression properties are stored in fields named
            // ...UsedInTypeCondition, so BaseToParentBaseUsedInTypeCondition returns
            // BaseToParentBaseUsedInTypeExpression.
            _baseToParentBaseUsedInTypeCondition = treeStructure.BaseToParentBaseUsedInTypeExpression;
            _baseParentToChildIdExpression = treeStructure.BaseParentToChildIdExpression;
            _baseParentToChildUsedInTypeCondition = treeStructure.BaseParentToChildUsedInTypeExpression;
            _baseParentIdExpression = treeStructure.BaseParentIdExpression;

            _parentColumnName = treeStructure.ParentObjectAttribute.Name;
            // The base table is the first table of the class that owns the parent attribute, and
            // the parent table is the first table of the class on the other side of its relation.
            _baseTableName = treeStructure.ParentObjectAttribute.BelongsToSchemaObjectClass.FirstTable.Name;
            _parentTableName = treeStructure.ParentObjectAttribute.RelationOtherSide.FirstTable.Name;
        }

        #endregion
    }
}
