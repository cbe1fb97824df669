namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Kinds of objects an <see cref="ObjectReference"/> (Type) points to.
    /// </summary>
    public static class ObjectReferenceType
    {
        /// <summary>
        /// An object of the SPS data layer, addressed by its type id and object id.
        /// </summary>
        public const int SPS = 1;
    }
}
