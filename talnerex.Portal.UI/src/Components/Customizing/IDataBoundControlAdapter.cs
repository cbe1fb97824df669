/*
 * Contract adding data hooks to the user control adapter: extra column and where strings, a
 * callback with the bound table, and a pre-request callback.
 */
using talnerex.SPS.DataLayer;
using system = System;


namespace talnerex.Portal.UI.Components.Customizing
{
    public interface IDataBoundControlAdapter : IUserControlAdapter
    {
        string AdditionalColumns { get; }
        string AdditionalWhereExpression { get; }
        void OnBindData(system.Data.DataTable data);
        void OnDataRequesting(FragmentRequestBase request);

    }

}
