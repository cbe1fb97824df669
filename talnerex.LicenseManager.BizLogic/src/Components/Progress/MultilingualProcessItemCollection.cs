using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Components.Progress
{
    /// <summary>
    /// A collection containing multilingual process items.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MultilingualProcessItemCollection : Collection<MultilingualProcessItem>
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public MultilingualProcessItemCollection()
            : base()
        {
        }
    }
}
