using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Request for a user's shopping cart: Guid.Empty as UserID means the current user; no
    /// recipients means the cart owner; an empty currency code means the user's preferred one.
    /// ClientView adjusts the item prices to the catalogs (CatalogID, or all of the recipients').
    /// </summary>
    [DataContract]
    public class ShoppingCartRequestInfo
    {
        [DataMember]
        public Guid UserID { get; set; }

        [DataMember]
        public Guid[] OrderRecipientIDs { get; set; }

        [DataMember]
        public Guid CatalogID { get; set; }

        [DataMember]
        public string CostsCurrencyCode { get; set; }

        [DataMember]
        public bool ClientView { get; set; }

        /// <summary>
        /// The names the portal pages set: UserId is UserID, CatalogId is CatalogID, and
        /// OrderRecipientId sets a single recipient.
        /// </summary>
        [IgnoreDataMember]
        public Guid UserId
        {
            get { return UserID; }
            set { UserID = value; }
        }

        [IgnoreDataMember]
        public Guid CatalogId
        {
            get { return CatalogID; }
            set { CatalogID = value; }
        }

        [IgnoreDataMember]
        public Guid OrderRecipientId
        {
            get { return OrderRecipientIDs != null && OrderRecipientIDs.Length > 0 ? OrderRecipientIDs[0] : Guid.Empty; }
            set { OrderRecipientIDs = new[] { value }; }
        }
    }
}
