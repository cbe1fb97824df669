using System;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Flags for which columns are selected; the values are powers of two so they can be combined.
    /// </summary>
    [Flags]
    public enum ColumnSelectOption
    {
        All = 1,
        Basic = 2,
        List = 4,
        WithoutBlobColumns = 8
    }

    /// <summary>
    /// Flags for which fragments are selected; the values are powers of two so they can be
    /// combined.
    /// </summary>
    [Flags]
    public enum FragmentSelectOption
    {
        All = 1,
        Mandatory = 2,
        List = 4,
        WithoutBlobColumns = 8
    }
}
