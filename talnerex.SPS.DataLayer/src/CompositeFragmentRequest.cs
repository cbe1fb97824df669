using System;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// A fragment request whose column list may reach into related classes (T(...) and
    /// relation expressions); it loads like its base, so SimpleLoad and BasicLoad are its base's.
    /// </summary>
    public class CompositeFragmentRequest : FragmentRequestBase
    {
        public CompositeFragmentRequest(Guid classId, string columns)
            : base(classId, ColumnSelectOption.List, columns)
        {
        }
    }
}
