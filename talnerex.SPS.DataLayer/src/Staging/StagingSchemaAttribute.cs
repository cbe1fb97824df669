namespace talnerex.SPS.DataLayer.Staging
{
    public class StagingSchemaAttribute
    {
        private readonly string name;

        /// <summary>
        /// Internal constructor: only this assembly creates instances; the name is stored as given,
        /// even null.
        /// </summary>
        internal StagingSchemaAttribute(string name)
        {
            this.name = name;
        }

        public string Name => name;
    }
}
