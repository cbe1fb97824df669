using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// One step of the progress chain of an order, booking or change (submitted, approval,
  /// provisioning, acceptance, ...), with the texts and image the portal shows and its sub-steps.
  /// </summary>
  [DataContract]
  public class ProgressChainItem
  {
    [DataMember]
    public string Title { get; set; }

    /// <summary>First text line (e.g. who requested).</summary>
    [DataMember]
    public string Text1 { get; set; }

    /// <summary>Second text line (e.g. the status or the date).</summary>
    [DataMember]
    public string Text2 { get; set; }

    [DataMember]
    public string ImageSkinID { get; set; }

    [DataMember]
    public string ImageUrl { get; set; }

    [DataMember]
    public string Icon { get; set; }

    /// <summary>When the step was reached (UTC); null while it is not.</summary>
    [DataMember]
    public DateTime? CreatedDate { get; set; }

    [DataMember]
    public bool IsActiveStep { get; set; }

    [DataMember]
    public ProgressChainItem[] ChildItems { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public bool Failed { get; set; }

    [DataMember]
    public bool AutomaticallyApproved { get; set; }
  }
}
