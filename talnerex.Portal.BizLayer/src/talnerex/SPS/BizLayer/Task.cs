namespace talnerex.SPS.BizLayer
{
    /// <summary>
    /// Attribute names of the ticket (activity) classes that tell which ticket type an activity is:
    /// the UsedInType attribute of a type is set when the activity is of that type.
    /// </summary>
    public static class Task
    {
        public const string UsedInTypeSPSActivityTypeIncidentAttributeName = "UsedInTypeSPSActivityTypeIncident";

        public const string UsedInTypeSPSActivityTypeServiceRequestAttributeName = "UsedInTypeSPSActivityTypeServiceRequest";
    }
}
