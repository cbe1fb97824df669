/*
 * Base of fragment settings: a data definition string plus the attribute settings for it.
 */
using System.Collections.Generic;


namespace Valnonex.Workflows.Activities.Common.Data.ManageObjects
{
    public abstract class BaseFragment
    {
        public IList<BaseAttribute> Attributes { get; set; }
        public string DataDefinition { get; set; }
    }
}
