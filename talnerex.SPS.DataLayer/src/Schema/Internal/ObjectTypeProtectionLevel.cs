namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Protection levels as type lists read an object type's ProtectionLevel: a type at Hidden
    /// or below (NotSet, Internal) is not offered for selection.
    /// </summary>
    public static class ObjectTypeProtectionLevel
    {
        public const ProtectionLevel Hidden = ProtectionLevel.Internal;
    }
}
