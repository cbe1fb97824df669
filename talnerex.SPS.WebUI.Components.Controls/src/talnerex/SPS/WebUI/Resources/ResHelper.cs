using System;

namespace talnerex.SPS.WebUI.Resources
{
    /// <summary>
    /// Resource lookups of the web UI bound to one type (see Valnonex.Resources.ResHelper).
    /// </summary>
    public class ResHelper : Valnonex.Resources.ResHelper
    {
        public ResHelper(Type type) : base(type)
        {
        }
    }
}
