using System;

namespace talnerex.SPS.Contracts.Connectors.Empirum
{
    /// <summary>
    /// A configuration group of the deployment server's group tree.
    /// </summary>
    public class ConfigGroup
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
