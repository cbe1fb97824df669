/*
 * Base for a named relation between a class and related objects in the SPS data layer. It applies
 * a RelationChanges set to an SPSObject by adding and removing references under Related[ClassName,
 * RelationName]. Every step is virtual. UpdateRelations adds before it removes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
    [ExcludeFromCodeCoverage]
    public abstract class RelationBase
    {
        private readonly string _className;
        private readonly string _relationName;
        /// <summary>
        /// The opposite relation name and the relation class name are set after construction,
        /// unlike the two names fixed in the constructor.
        /// </summary>
        private string _opositeRelationName;
        private string _relationClassName;

        public string OpositeRelationName
        {
            get { return _opositeRelationName; }
            set { _opositeRelationName = value; }
        }

        public string RelationClassName
        {
            get { return _relationClassName; }
            set { _relationClassName = value; }
        }

        public Guid RelationClassId
        {
            // The id is looked up from RelationClassName on every read, so that name must be set
            // first.
            get { return SPSDataEngineSchemaReader.ClassGetIDFromName(RelationClassName); }
        }

        protected RelationBase(string className, string relationName)
        {
            _className = className;
            _relationName = relationName;
        }

        public string RelationName
        {
            get { return _relationName; }
        }

        public string ClassName
        {
            get { return _className; }
        }

        public virtual void AddRelations(SPSObject spsObject, RelationChanges relationChanges)
        {
            foreach (var added in relationChanges.AddedItems)
            {
                spsObject.Related[ClassName, RelationName].AddRef(added.Id);
            }
        }

        public virtual void RemoveRelations(SPSObject spsObject, RelationChanges relationChanges)
        {
            foreach (var removed in relationChanges.RemovedItems)
            {
                spsObject.Related[ClassName, RelationName].RemoveRef(removed.Id);
            }
        }

        public virtual void UpdateRelations(SPSObject spsObject, RelationChanges relationChanges)
        {
            // An id present in both AddedItems and RemovedItems has AddRef applied before
            // RemoveRef.
            AddRelations(spsObject, relationChanges);
            RemoveRelations(spsObject, relationChanges);
        }

        public virtual System.Collections.ArrayList GetRelatedIds(SPSObject spsObject, bool forceSync = false)
        {
            return spsObject.Related[ClassName, RelationName].GetRef();
        }
    }
}
