namespace Valnonex.Contracts.Platform.DataContracts
{
    /// <summary>
    /// Names of the meta infos a schema class carries (SPSDataEngineSchemaReader.ClassGetMetaInfo).
    /// </summary>
    public static class SPSClassMetaInfo
    {
        public const string DisplayExpression = "DisplayExpression";
    }
}
