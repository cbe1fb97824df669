/*
 * Describes data commands against one object class, together with the security checks attached to
 * them, and lets processors handle them through a visitor. A DataCommand records which single
 * pre/post security check applies and whether attribute checks apply. On every access it resolves
 * table, database, schema, key column and language-class details from its base class.
 * DataCommandCollection groups commands as a list of lists.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandCollection : List<List<DataCommand>>
    {
    }

    /// <summary>
    /// One overload per command kind. The overload that runs is chosen from the static type of the
    /// argument passed in AcceptVisitor.
    /// </summary>
    internal abstract class DataCommandVisitor
    {
        public abstract void Visit(DataCommandDataTableUpdate instruction);
        public abstract void Visit(DataCommandDataTableInsert instruction);
        public abstract void Visit(DataCommandDataTableDelete instruction);
        public abstract void Visit(DataCommandQueryDelete instruction);
        public abstract void Visit(DataCommandQueryUpdate instruction);
        /// <summary>
        /// Reached by the base AcceptVisitor, where this has the static type DataCommand. A
        /// subclass must override AcceptVisitor to reach its own overload.
        /// </summary>
        public abstract void Visit(DataCommand instruction);
    }

    internal abstract class DataCommand
    {
        private readonly PrePostSecurity _checkPrePostSecurity;

        private readonly AttributeSecurity _attributeSecurity;

        private readonly ObjectClass _baseClass;

        /// <summary>
        /// Null when the command is built with AttributeSecurity.NoCheck; otherwise the list from
        /// SecurityManager, which may be empty.
        /// </summary>
        private readonly List<Guid> _writeProtectedAttributeIds;

        private readonly Guid _typeId;

        public enum AttributeSecurity
        {
            NoCheck = 0,
            Check = 1,
        }

        /// <summary>
        /// Only one of these values is stored per command, so a command carries at most one pre or
        /// post check.
        /// </summary>
        public enum PrePostSecurity
        {
            NoCheck = 0,
            CheckPreDelete = 1,
            CheckPreWrite = 2,
            CheckPreInsert = 3,
            CheckPostDelete = 4,
            CheckPostWrite = 5,
            CheckPostInsert = 6,
            CheckPreRead = 7,
        }


        internal DataCommand(PrePostSecurity checkPrePostSecurity, AttributeSecurity attributeSecurity, ObjectClass baseClass, Guid typeId)
        {
            _checkPrePostSecurity = checkPrePostSecurity;
            _baseClass = baseClass;
            _attributeSecurity = attributeSecurity;
            _typeId = typeId;
            // When checks are requested but the class has no write-protected attributes, the check
            // is switched off. CheckAttributeSecurity then reports Check only when the list is
            // non-empty.
            if (_attributeSecurity == AttributeSecurity.Check)
            {
                _writeProtectedAttributeIds = SecurityManager.GetWriteProtectedAttributeIds(_baseClass);
                if (_writeProtectedAttributeIds.Count == 0)
                    _attributeSecurity = AttributeSecurity.NoCheck;
            }
        }

        public Guid TypeId
        {
            get { return _typeId; }
        }

        public virtual void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal List<Guid> WriteProtectedAttributeIds
        {
            get { return _writeProtectedAttributeIds; }
        }

        /// <summary>
        /// Null means no filter; the base command provides none for either expression.
        /// </summary>
        public virtual BaseExpression WhereExpression
        {
            get { return null; }
        }

        public virtual BaseExpression SecurityCheckWhereExpression
        {
            get { return null; }
        }

        /// <summary>
        /// These names are read from the base class's first table on every access and are not
        /// cached.
        /// </summary>
        public string TableName
        {
            get { return _baseClass.FirstTable.Name; }
        }

        public string DBName
        {
            get { return _baseClass.FirstTable.StoredIn.DatabaseName; }
        }

        public string DBSchemaName
        {
            get { return _baseClass.FirstTable.StoredIn.DatabaseSchema; }
        }

        public string ObjectIdColumn
        {
            get { return SchemaHelper.GetObjectIdColumn(_baseClass); }
        }

        public string PrimaryKeyDbColumn
        {
            get
            {
                // Scans the attributes in table order and returns the stored column name of the
                // first one whose PrimaryKey is non-zero. Returns null when no attribute
                // qualifies.
                foreach (ObjectAttribute attribute in _baseClass.AttributeTable)
                {
                    if (attribute.PrimaryKey != 0)
                    {
                        return attribute.StoredInSchemaDataAttribute.Name;
                    }
                }
                return null;
            }
        }

        public Guid[] UsedInTypeIds
        {
            get { return SchemaHelper.GetUsedInTypeIds(_baseClass); }
        }

        public string LanguageClassBaseTable
        {
            get { return SchemaHelper.GetLanguageClassBaseTable(_baseClass); }
        }

        public string LanguageClassOwnerColumn
        {
            get { return SchemaHelper.GetLanguageClassOwnerColumn(_baseClass); }
        }

        public bool NeedsLanguageClassQuery
        {
            get { return _baseClass.ClassType == ObjectClassType.LanguageClass; }
        }

        public PrePostSecurity CheckPrePostSecurity
        {
            get { return _checkPrePostSecurity; }
        }

        public AttributeSecurity CheckAttributeSecurity
        {
            get { return _attributeSecurity; }
        }

        internal ObjectClass BaseClass
        {
            get { return _baseClass; }
        }

        /// <summary>
        /// For a language class, OwnerOfLanguageClass is returned; any other class returns itself.
        /// </summary>
        internal ObjectClass ProtectionRelevantBaseClass
        {
            get
            {
                if (_baseClass.ClassType == ObjectClassType.LanguageClass)
                {
                    return _baseClass.OwnerOfLanguageClass;
                }
                return _baseClass;
            }
        }
    }
}
