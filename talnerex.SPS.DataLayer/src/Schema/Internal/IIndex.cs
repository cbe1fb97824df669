namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// An index over attributes of a data definition.
    /// </summary>
    public interface IIndex : ISchemaClassTableMember
    {
        AttributeIndexType IndexType { get; }
        string DBName { get; }
    }
}
