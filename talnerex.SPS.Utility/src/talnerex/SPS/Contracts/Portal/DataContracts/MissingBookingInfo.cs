using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// A booking that demand detection found missing (a consumer uses a service without a booking)
  /// or obsolete (IsUninstallation: a booking without use), as proposed to the user and then
  /// created from it.
  /// </summary>
  [DataContract]
  public class MissingBookingInfo
  {
    public MissingBookingInfo(Guid id)
    {
      this.Id = id;
    }

    /// <summary>ID of the proposal (and of the booking created from it).</summary>
    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public bool IsUninstallation { get; set; }

    /// <summary>The existing booking an obsolete proposal refers to.</summary>
    [DataMember]
    public Guid BookingID { get; set; }

    [DataMember]
    public BookingAccountingStatus AccountingStatus { get; set; }

    [DataMember]
    public Guid RecipientId { get; set; }

    [DataMember]
    public string RecipientName { get; set; }

    [DataMember]
    public Guid ServiceId { get; set; }

    [DataMember]
    public Guid CostCenterId { get; set; }

    [DataMember]
    public string CostCenterName { get; set; }

    [DataMember]
    public Guid TargetId { get; set; }

    [DataMember]
    public string TargetName { get; set; }

    [DataMember]
    public Guid InstanceId { get; set; }

    [DataMember]
    public string InstanceName { get; set; }

    [DataMember]
    public Guid CatalogID { get; set; }

    [DataMember]
    public string CatalogName { get; set; }

    [DataMember]
    public string CatalogCurrencyCode { get; set; }

    [DataMember]
    public decimal PaymentAmount { get; set; }

    /// <summary>PaymentAmount is a custom price of the consumer, in the default currency.</summary>
    [DataMember]
    public bool CustomPrice { get; set; }

    /// <summary>Display string of the service's payment method.</summary>
    [DataMember]
    public string ServicePaymentMethod { get; set; }

    /// <summary>Display string of the service's payment cycle.</summary>
    [DataMember]
    public string ServicePaymentCycle { get; set; }

    [DataMember]
    public string Comment { get; set; }
  }
}
