using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     Container für alle SPS-GroupNames (innerhalb einer SPS-Group)
    /// </summary>
    public sealed class SPSGroupMemberCollection : SPSBaseCollection
    {
        private readonly SPSGroup _container;

        #region constructors

        /// <summary>
        ///     Standardkonstruktor
        /// </summary>
        /// <param name="manager">Die Schema-Manager Instance</param>
        /// <param name="builder">Die Schema-Builder Instance</param>
        internal SPSGroupMemberCollection(SchemaManager manager, SchemaBuilder builder, SPSGroup container)
            : base(manager, builder, false)
        {
            _container = container;
        }

        #endregion constructors

        #region public methods
        /// <summary>
        ///     Indexer-Methode für den direkten Zugriff auf einen Eintrag.
        /// </summary>
        /// <param name="key">Der SPS-Key des zu holenden Eintrags</param>
        /// <returns>Die gefundene GroupMember Instanz</returns>
        public ISPSGroupMember this[Guid key]
        {
            get { return (ISPSGroupMember) Dictionary[key]; }
        }

        /// <summary>
        ///     Liefert die GroupMember anhand des übergebenen ID.
        /// </summary>
        /// <param name="key">Der SPS-Key des gesuchten Objekts</param>
        /// <returns>Entweder den gefundenen GroupMember oder null</returns>
        public ISPSGroupMember FromKey(Guid key)
        {
            if (Contains(key))
                return (ISPSGroupMember) Dictionary[key];
            // Falls noch nicht im Schema vorhanden, return null
            return null;
        }

        /// <summary>
        ///     Liefert die GroupMember anhand des übergebenen Namens.
        /// </summary>
        /// <param name="name">Der Name des gesuchten Objekts</param>
        /// <returns>Entweder den gefundene GroupMember oder null</returns>
        public ISPSGroupMember FromName(string name)
        {
            return InternalFromName(name) as ISPSGroupMember;
        }

        /// <summary>
        ///     Fügt ein Item zur Collection hinzu
        /// </summary>
        /// <param name="value">Der SPS-GroupMember der hinzuzufügen ist</param>
        public void Add(ISPSGroupMember value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            base.Add(value);
        }

        public bool ContainsValue(ISPSGroupMember value)
        {
            return base.ContainsValue(value);
        }
        #endregion public methods

        #region private bzw. protected methods
        protected override void SpecialOnInsert(object objectKey, object objectValue)
        {
            var key = (Guid)objectKey;
            var value = (ISPSGroupMember)objectValue;

            // The group validates the member before MemberAdd, so a rejected member causes no
            // group change and is not stored.
            _container.CheckInsert(value, this);
            _container.MemberAdd(value, this);
        }

        protected override void SpecialOnRemove(object objectKey, object objectValue)
        {
            var key = (Guid)objectKey;
            var value = (ISPSGroupMember)objectValue;

            // Guards against a null value; the remove check and MemberRemove run only for a real
            // member.
            if (value != null)
            {
                _container.CheckRemove(value, this);
                _container.MemberRemove(value, this);
            }
        }
        /// <summary>
        /// Runs on every insert, including AddOnlyToCollection, so the group always learns of the
        /// new member.
        /// </summary>
        protected override void SpecialOnCollectionInsert(object objectKey, object objectValue)
        {
            _container.AfterInsert(objectValue as ISPSGroupMember, this);
        }
        protected override void SpecialOnCollectionRemove(object objectKey, object objectValue)
        {
            _container.AfterRemove(objectValue as ISPSGroupMember, this);
        }
        #endregion private bzw. protected methods
    }
}
