/*
 * Keeps the staging classes of a staging type and the staging relations of a staging class in
 * DictionaryBase collections keyed by the upper-cased name, so the indexer, Remove and Contains
 * upper-case the name the same way. Each collection builds its members itself from its container
 * and the container's prefix. Before every change DictionaryBase runs OnValidate, which defers to
 * the container. It then runs OnInsert or OnRemove, which switch the container's automatic
 * creation to None.
 */
using System.Collections;

namespace talnerex.SPS.DataLayer.Staging
{
    /// <summary>
    /// The staging classes of a staging type, keyed by name (case-insensitive). Adding or removing
    /// by hand turns the type's automatic class creation off.
    /// </summary>
    public sealed class StagingSchemaClassCollection : DictionaryBase
    {
        private readonly StagingSchemaType container;

        internal StagingSchemaClassCollection(StagingSchemaType container)
        {
            this.container = container;
        }

        public StagingSchemaClass this[string name]
        {
            get
            {
                // Checked before ToUpper, so a null name returns null instead of throwing; an
                // unknown name also yields null, because the underlying hashtable returns null for
                // a missing key.
                if (string.IsNullOrEmpty(name))
                    return null;
                return Dictionary[name.ToUpper()] as StagingSchemaClass;
            }
        }

        public StagingSchemaClass Add(string name)
        {
            var stagingSchemaClass = new StagingSchemaClass(name, container, container.Prefix);
            // A duplicate name throws from the hashtable only after OnValidate and OnInsert have
            // run, so ClassCreation is already None by then.
            Dictionary.Add(name.ToUpper(), stagingSchemaClass);
            return stagingSchemaClass;
        }

        public void Remove(string name)
        {
            // An unknown name is ignored and leaves ClassCreation unchanged, since DictionaryBase
            // skips the hooks when the key is absent.
            Dictionary.Remove(name.ToUpper());
        }

        public bool Contains(string name)
        {
            return Dictionary.Contains(name.ToUpper());
        }

        /// <summary>
        /// Hides the base enumerator, so foreach over this type yields the classes themselves;
        /// through the IDictionary interface it still yields DictionaryEntry pairs.
        /// </summary>
        public new IEnumerator GetEnumerator()
        {
            return Dictionary.Values.GetEnumerator();
        }

        protected override void OnInsert(object key, object value)
        {
            container.ClassCreation = ClassCreation.None;
        }

        protected override void OnRemove(object key, object value)
        {
            container.ClassCreation = ClassCreation.None;
        }

        protected override void OnValidate(object key, object value)
        {
            container.OnValidate(value as StagingSchemaClass);
        }
    }

    /// <summary>
    /// The staging relations of a staging class, keyed by relation attribute name
    /// (case-insensitive). Adding or removing by hand turns automatic relation creation off.
    /// </summary>
    public sealed class StagingSchemaRelationCollection : DictionaryBase
    {
        private readonly StagingSchemaClass container;

        internal StagingSchemaRelationCollection(StagingSchemaClass container)
        {
            this.container = container;
        }

        public StagingSchemaRelation this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                    return null;
                return Dictionary[name.ToUpper()] as StagingSchemaRelation;
            }
        }

        public StagingSchemaRelation Add(string relationAttributeName)
        {
            var stagingSchemaRelation = new StagingSchemaRelation(relationAttributeName, container, container.Prefix);
            Dictionary.Add(relationAttributeName.ToUpper(), stagingSchemaRelation);
            return stagingSchemaRelation;
        }

        public void Remove(string name)
        {
            Dictionary.Remove(name.ToUpper());
        }

        public bool Contains(string name)
        {
            return Dictionary.Contains(name.ToUpper());
        }

        public new IEnumerator GetEnumerator()
        {
            return Dictionary.Values.GetEnumerator();
        }

        protected override void OnInsert(object key, object value)
        {
            container.RelationCreation = RelationCreation.None;
        }

        protected override void OnRemove(object key, object value)
        {
            container.RelationCreation = RelationCreation.None;
        }

        protected override void OnValidate(object key, object value)
        {
            // The container also gets the stored relation on removal, not only on add.
            container.OnValidate(value as StagingSchemaRelation);
        }
    }
}
