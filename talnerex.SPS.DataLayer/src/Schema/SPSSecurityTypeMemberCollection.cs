using System;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
    #region SPSSecurityTypeMemberCollection

    /// <summary>
    /// A typed synchronized collection to access <b>SPSSecurityType</b> by their ID or Name.
    /// </summary>
    public class SPSSecurityTypeMemberCollection : SPSBaseCollection
    {
        /// <summary> 
        ///    The containing SPSSecurityTypeGroup. 
        /// </summary> 
        private readonly SPSSecurityTypeGroup _spsSecurityTypeGroup;

        internal SPSSecurityTypeMemberCollection(SchemaManager manager, SchemaBuilder builder, SPSSecurityTypeGroup spsSecurityTypeGroup) :
            base(manager, builder, false)
        {
            _spsSecurityTypeGroup = spsSecurityTypeGroup;
        }

        /// <summary>
        /// Gets SPSSecurityType by the specified <b>Guid</b>.
        /// </summary>
        /// <param name="key">The unique ID of <b>SPSSecurityType</b> to retrieve.</param>
        public SPSType this[Guid key] => (SPSType)Dictionary[key];

        /// <summary>
        /// Gets <b>SPSSecurityType</b> by the specified <b>Guid</b>.
        /// </summary>
        /// <param name="key">The unique ID of <b>SPSSecurityType</b> to retrieve.</param>
        public SPSType FromKey(Guid key)
        {
            if (Contains(key))
            {
                return (SPSType)Dictionary[key];
            }

            return null;
        }

        /// <summary>
        /// Gets <b>SPSSecurityType</b> by the specified name.
        /// </summary>
        /// <param name="name">The name of <b>SPSSecurityType</b> to retrieve.</param>
        public SPSType FromName(string name)
        {
            // Name lookup is delegated to the base class. A member that is not an SPSType comes
            // back as null because of the "as" cast.
            return InternalFromName(name) as SPSType;
        }

        /// <summary>
        /// Adds a <b>SPSSecurityType</b> to the end of the collection.
        /// </summary>
        /// <param name="value">The <b>SPSSecurityType</b> to add.</param>
        public void Add(SPSType value)
        {
            // Validate incoming parameter
            if (value == null)
                throw new ArgumentNullException("value");

            // Add SPSSecurityType into collection
            base.Add(value);
        }

        /// <summary>
        /// Returns a value indicating whether the collection contains specified type.
        /// </summary>
        /// <param name="value">The type to search.</param>
        /// <returns><c>true</c> if the collection contains the specified type; otherwise <c>false</c>.</returns>
        public bool ContainsValue(SPSType value)
        {
            return base.ContainsValue(value);
        }
        
        /// <inheritdoc />
        /// <summary>
        /// Performs additional custom processes when inserting a contraint into the collection instance through base Add() method.
        /// </summary>
        /// <param name="objectKey">The key of <b>Guid</b> type.</param>
        /// <param name="objectValue">The value of <b>SPSType</b> type in the collection.</param> 
        protected override void SpecialOnInsert(Object objectKey, Object objectValue)
        {
            var spsSecurityTypeKey = (Guid)objectKey;
            var spsSecurityTypeValue = (SPSType)objectValue;

            // Check if the owning group object is already in the schema
            if (_spsSecurityTypeGroup.DataRow != null)
            {
                // The spsSecurityTypeValue must already be in the schema in order to add it to the collection
                if (spsSecurityTypeValue.InternalObject == null)
                    throw new SPSSchemaBuilderException(typeof(SPSSecurityTypeMemberCollection), "TypeNotInSchema");

                // Internally add this object to the schema
                _spsSecurityTypeGroup.Builder.ExecuteCommand(new SecurityTypeMemberToGroupAdd(_spsSecurityTypeGroup.Manager,
                    _spsSecurityTypeGroup.Builder, _spsSecurityTypeGroup, spsSecurityTypeValue));
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Performs additional custom processes when removing a contraint from the security type through base Remove() method.
        /// </summary>
        /// <param name="objectKey">The key of <b>Guid</b> type.</param>
        /// <param name="objectValue">The value of <b>SPSType</b> type in the collection.</param> 
        protected override void SpecialOnRemove(Object objectKey, Object objectValue)
        {
            var spsSecurityTypeKey = (Guid)objectKey;
            var spsSecurityTypeValue = (SPSType)objectValue;

            // If didn't find any SPSType then just don't execute the OnRemove.
            if (spsSecurityTypeValue != null)
            {
                // Check if the containing SPSSecurityTypeGroup is already in the schema
                if (_spsSecurityTypeGroup.DataRow != null)
                {
                    // Internally remove this type from the group in the schema
                    _spsSecurityTypeGroup.Builder.ExecuteCommand(new SecurityTypeMemberFromGroupRemove(_spsSecurityTypeGroup.Manager,
                        _spsSecurityTypeGroup.Builder, _spsSecurityTypeGroup, spsSecurityTypeValue));
                }
            }
        }
    }
    #endregion
}
