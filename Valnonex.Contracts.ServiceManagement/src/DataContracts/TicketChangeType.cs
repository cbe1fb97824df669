namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  /// Values are implicit, starting at 0, so inserting a new member shifts the values of those after
  /// it.
  /// </summary>
  public enum TicketChangeType
  {
    /// <summary>
    /// ResponsibleRole was changed, because of Activity's reclassification to Incident (special handling for different Profiles)
    /// </summary>
    ResponsibleRoleChangedDuringReclassificationToIncident,
    /// <summary>
    /// ResponsibleRole was changed, because of Activity's reclassification to Service Request (special handling for different Profiles)
    /// </summary>
    ResponsibleRoleChangedDuringReclassificationToServiceRequest
  }
}
