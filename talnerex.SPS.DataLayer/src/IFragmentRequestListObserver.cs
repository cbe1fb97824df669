/*
 * An internal observer notified when a fragment request is inserted or deleted, with hooks around
 * loading.
 */
using System.Data.Common;

namespace talnerex.SPS.DataLayer
{
    internal
        interface IFragmentRequestListObserver
    {
        void OnInsert(FragmentRequestBase fragmentRequest);
        void OnDelete(FragmentRequestBase fragmentRequest);
        void PrepareLoad();
        void FinalizeLoad();
    }
}
