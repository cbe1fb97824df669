/*
 * Default implementation of the data-bound adapter contract on top of the base user control
 * adapter: both extra query strings return null and both data hooks do nothing, so subclasses
 * override only what they need.
 */
using system = System;
using systemWeb = System.Web;
using systemWebUI = System.Web.UI;
using systemData = System.Data;
using talnerex.Portal.UI.Components;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Components.Customizing
{
    public class BaseDataBoundControlAdapter : BaseUserControlAdapter, IDataBoundControlAdapter
    {
        public virtual string AdditionalColumns
        {
            get { return null; }
        }

        public virtual string AdditionalWhereExpression
        {
            get { return null; }
        }

        public virtual void OnBindData(system.Data.DataTable data)
        {
        }

        public virtual void OnDataRequesting(FragmentRequestBase request)
        {
        }
    }
}
