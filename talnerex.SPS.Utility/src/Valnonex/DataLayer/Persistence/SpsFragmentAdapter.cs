using System;
using talnerex.SPS.DataLayer;

namespace Valnonex.DataLayer.Persistence
{
    /// <summary>
    /// Writes a fragment of the SPS data layer (its rows, through the data engine).
    /// </summary>
    public class SpsFragmentAdapter : IFragmentAdapter
    {
        private readonly SPSFragment _fragment;

        public SpsFragmentAdapter(SPSFragment fragment)
        {
            if (fragment == null)
                throw new ArgumentNullException(nameof(fragment));
            _fragment = fragment;
        }

        public void Update()
        {
            _fragment.Update();
        }
    }
}
