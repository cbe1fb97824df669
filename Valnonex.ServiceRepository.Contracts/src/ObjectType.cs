namespace Valnonex.ServiceRepository.Contracts
{
    /// <summary>
    /// Kinds of objects an ObjectReference.Type names; an instance is an object of the SPS data
    /// layer (ObjectReferenceType.SPS).
    /// </summary>
    public static class ObjectType
    {
        public const int Instance = ObjectReferenceType.SPS;
    }
}
