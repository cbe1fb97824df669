/*
 * Holds, for one parent-child tree structure, the root and lost-and-found ids, the expressions
 * taken from an ObjectTreeStructure, and the table and column names derived from its parent
 * attribute. It also holds trigger and stored-procedure names. The constructor fills everything
 * except those trigger and procedure names and the parent-child class table name, which stay null
 * until assigned through their setters. Of the expressions, only BaseUsedInTypeCondition can
 * change after construction.
 */
using System;
using Guid = System.Guid;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DbTreeParentChildStructureData
    {
        /// <summary>
        /// The ids can be changed later: the lost-and-found pair has public setters, the root pair
        /// only internal ones.
        /// </summary>
        private Guid _rootObjectId;
        private Guid _rootAsParentId;
        private Guid _lostAndFoundObjectId;
        private Guid _lostAndFoundAsParentId;
        /// <summary>
        /// The only expression with a setter; the other expression fields are readonly.
        /// </summary>
        private BaseExpression _baseUsedInTypeCondition;
        private readonly BaseExpression _parentUsedInTypeConditionExpression;
        private readonly BaseExpression _baseToParentExpression;
        private readonly BaseExpression _baseToParentBaseIdExpression;
        private readonly BaseExpression _baseParentIdExpression;
        private readonly BaseExpression _baseParentObjectIdExpression;
        private readonly BaseExpression _parentBaseToParentExpression;
        /// <summary>
        /// Derived in the constructor from the tree's parent attribute; internal setters allow them
        /// to be replaced later.
        /// </summary>
        private string _parentColumnName;
        private string _baseTableName;
        private string _parentTableName;
        private string _parentChildClassTableName;
        /// <summary>
        /// The plain and Db-prefixed names form two parallel sets, and the constructor assigns none
        /// of them.
        /// </summary>
        private string _triggerInsertName;
        private string _triggerUpdateName;
        private string _triggerDeleteName;
        private string _triggerBaseInsertName;

        private string _insertProcedureName;

        private string _updateProcedureName;

        private string _deleteProcedureName;

        private string _fillParentChildTableProcedureName;

        private string _dbTriggerInsertName;

        private string _dbTriggerUpdateName;

        private string _dbTriggerBaseInsertName;

        private string _dbTriggerDeleteName;

        private string _dbInsertProcedureName;

        private string _dbUpdateProcedureName;

        private string _dbDeleteProcedureName;

        private string _dbFillParentChildTableProcedureName;

        /// <summary>
        /// treeStructure and its ParentObjectAttribute are dereferenced here, so neither may be
        /// null.
        /// </summary>
        internal DbTreeParentChildStructureData(Guid rootObjectId, Guid rootAsParentId, Guid lostAndFoundObjectId,
            Guid lostAndFoundAsParentId, ObjectTreeStructure treeStructure)
        {
            _rootObjectId = rootObjectId;
            _rootAsParentId = rootAsParentId;
            _lostAndFoundObjectId = lostAndFoundObjectId;
            _lostAndFoundAsParentId = lostAndFoundAsParentId;
            _baseUsedInTypeCondition = treeStructure.BaseUsedInTypeCondition;
            _parentUsedInTypeConditionExpression = treeStructure.ParentUsedInTypeCondition;
            _baseToParentExpression = treeStructure.BaseToParentExpression;
            _baseToParentBaseIdExpression = treeStructure.BaseToParentBaseIdExpression;
            _baseParentIdExpression = treeStructure.BaseParentIdExpression;
            _baseParentObjectIdExpression = treeStructure.BaseParentObjectIdExpression;
            _parentBaseToParentExpression = treeStructure.ParentBaseToParentExpression;
            _parentColumnName = treeStructure.ParentObjectAttribute.Name;
            // Base table is the first table of the class that owns the parent attribute. Example:
            // an attribute on a class whose first table is FolderTbl gives BaseTableName
            // FolderTbl.
            _baseTableName = treeStructure.ParentObjectAttribute.BelongsToSchemaObjectClass.FirstTable.Name;
            // Parent table is the first table of the class on the other side of the relation. For
            // a relation back to the same class, it equals the base table.
            _parentTableName = treeStructure.ParentObjectAttribute.RelationOtherSide.FirstTable.Name;
        }

        public BaseExpression BaseParentIdExpression => _baseParentIdExpression;

        public BaseExpression ParentBaseToParentExpression => _parentBaseToParentExpression;

        /// <summary>
        /// The setter is internal, while the LostAndFound setters are public.
        /// </summary>
        public Guid RootObjectId
        {
            get { return _rootObjectId; }
            internal set { _rootObjectId = value; }
        }

        public Guid RootAsParentId
        {
            get { return _rootAsParentId; }
            internal set { _rootAsParentId = value; }
        }

        public Guid LostAndFoundObjectId
        {
            get { return _lostAndFoundObjectId; }
            set { _lostAndFoundObjectId = value; }
        }

        public Guid LostAndFoundAsParentId
        {
            get { return _lostAndFoundAsParentId; }
            set { _lostAndFoundAsParentId = value; }
        }

        public BaseExpression BaseUsedInTypeCondition
        {
            get { return _baseUsedInTypeCondition; }
            internal set { _baseUsedInTypeCondition = value; }
        }
        public BaseExpression ParentUsedInTypeConditionExpression
        {
            get { return _parentUsedInTypeConditionExpression; }
        }

        public BaseExpression BaseToParentBaseIdExpression
        {
            get { return _baseToParentBaseIdExpression; }
        }

        public BaseExpression BaseToParentExpression
        {
            get { return _baseToParentExpression; }
        }

        public string ParentColumnName
        {
            get { return _parentColumnName; }
            internal set { _parentColumnName = value; }
        }

        public string BaseTableName
        {
            get { return _baseTableName; }
            internal set { _baseTableName = value; }
        }

        public string ParentTableName
        {
            get { return _parentTableName; }
            internal set { _parentTableName = value; }
        }


        /// <summary>
        /// Null until set, because the constructor assigns no trigger or procedure name.
        /// </summary>
        public string TriggerInsertName
        {
            get { return _triggerInsertName; }
            internal set { _triggerInsertName = value; }
        }

        public string TriggerUpdateName
        {
            get { return _triggerUpdateName; }
            internal set { _triggerUpdateName = value; }
        }

        public string TriggerDeleteName
        {
            get { return _triggerDeleteName; }
            internal set { _triggerDeleteName = value; }
        }

        /// <summary>
        /// Unlike the other plain trigger names, this setter is public.
        /// </summary>
        public string TriggerBaseInsertName
        {
            get { return _triggerBaseInsertName; }
            set { _triggerBaseInsertName = value; }
        }

        public string DbTriggerBaseInsertName
        {
            get { return _dbTriggerBaseInsertName; }
            internal set { _dbTriggerBaseInsertName = value; }
        }

        public string InsertProcedureName
        {
            get { return _insertProcedureName; }
            internal set { _insertProcedureName = value; }
        }

        public string UpdateProcedureName
        {
            get { return _updateProcedureName; }
            internal set { _updateProcedureName = value; }
        }

        public string DeleteProcedureName
        {
            get { return _deleteProcedureName; }
            internal set { _deleteProcedureName = value; }
        }

        /// <summary>
        /// Null until assigned; it is not derived from the tree structure.
        /// </summary>
        public string ParentChildClassTableName
        {
            get { return _parentChildClassTableName; }
            internal set { _parentChildClassTableName = value; }
        }

        /// <summary>
        /// The Db-prefixed procedure and trigger names have public setters, except
        /// DbTriggerBaseInsertName, whose setter is internal.
        /// </summary>
        public string DbUpdateProcedureName
        {
            get { return _dbUpdateProcedureName; }
            set { _dbUpdateProcedureName = value; }
        }

        public string DbInsertProcedureName
        {
            get { return _dbInsertProcedureName; }
            set { _dbInsertProcedureName = value; }
        }

        public string DbDeleteProcedureName
        {
            get { return _dbDeleteProcedureName; }
            set { _dbDeleteProcedureName = value; }
        }

        public string DbTriggerInsertName
        {
            get { return _dbTriggerInsertName; }
            set { _dbTriggerInsertName = value; }
        }

        public string DbTriggerUpdateName
        {
            get { return _dbTriggerUpdateName; }
            set { _dbTriggerUpdateName = value; }
        }

        public string DbTriggerDeleteName
        {
            get { return _dbTriggerDeleteName; }
            set { _dbTriggerDeleteName = value; }
        }

        /// <summary>
        /// Unlike the other plain procedure names, this one has a public setter.
        /// </summary>
        public string FillParentChildTableProcedureName
        {
            get { return _fillParentChildTableProcedureName; }
            set { _fillParentChildTableProcedureName = value; }
        }

        public string DbFillParentChildTableProcedureName
        {
            get { return _dbFillParentChildTableProcedureName; }
            set { _dbFillParentChildTableProcedureName = value; }
        }

        /// <summary>
        /// Taken from treeStructure.BaseParentObjectIdExpression at construction; it has no setter.
        /// </summary>
        public BaseExpression BaseParentObjectIdExpression => _baseParentObjectIdExpression;
    }
}
