using System.Collections.Generic;
using System.Runtime.Serialization;
using Valnonex.Contracts.Platform.Schema.DataContracts;

namespace Valnonex.Contracts.Platform.Data.AddressBook
{
    /// <summary>
    /// What kind of contacts should be retunred.
    /// </summary>
    public enum ContactType
    {
        /// <summary>
        /// Private person.
        /// </summary>
        Person,

        /// <summary>
        /// Business contact.
        /// </summary>
        BusinessContact,

        /// <summary>
        /// Business partner.
        /// </summary>
        BusinessPartner,

        // The portal's name for a person entry.
        Employee = Person
    }

    /// <summary>
    /// Data contract for the contact attribute field.
    /// </summary>
    [DataContract]
    public enum ContactAttributeType
    { 
        /// <summary>
        /// Unknown field.
        /// </summary>
        Unknown,

        /// <summary>
        /// Normal Text field.
        /// </summary>
        Text,

        /// <summary>
        /// List field (one select choice only).
        /// </summary>
        Relation,
          
        /// <summary>
        /// System field - EMails, Vimba Ids.
        /// </summary>
        System,

        // The portal's names: no type filter, a plain class property, a primary (system) field.
        None = Unknown,
        ClassProperty = Text,
        Primary = System
    }

    /// <summary>
    /// Data contract for the contact address mapping type.
    /// </summary>
    [DataContract]
    public enum AddressMappingType
    {
        /// <summary>
        /// Show map using google api.
        /// </summary>
        [EnumMember]
        Google,

        /// <summary>
        /// Show map using bing api.
        /// </summary>
        [EnumMember]
        Bing,

        /// <summary>
        /// No map will be displayed.
        /// </summary>
        [EnumMember]
        NoMap
    }

    /// <summary>
    /// Filter and paging options for an address book query.
    /// </summary>
    [DataContract]
    public class AddressBookRequest
    {
    }
}
