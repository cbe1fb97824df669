using System;

namespace Valnonex.Contracts.Platform.ComplianceRules
{
    /// <summary>
    /// Compliance rule constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The context Guid that causes the Complioance Rule engine to skip processing
        /// </summary>
        public static Guid ContextIdSkipProcessing { get => new Guid("96B0687B-5A15-4835-BFE7-36493C8AB751"); }
    }
}
