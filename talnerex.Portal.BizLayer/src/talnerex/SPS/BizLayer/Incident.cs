using talnerex.Portal.BizLayer.Utility;

namespace talnerex.SPS.BizLayer
{
    /// <summary>
    /// Attribute names of the incident class (SPSActivityClassIncident) that the portal reads.
    /// </summary>
    public static class Incident
    {
        /// <summary>
        /// Holds the TicketHandling of a ticket an order was placed from.
        /// </summary>
        public const string HandleRelatedIncidentAttributeNameConst = HandlingTicketHelper.HandleRelatedIncidentAttributeName;
    }
}
