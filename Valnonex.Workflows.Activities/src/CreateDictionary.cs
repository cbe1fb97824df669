/*
 * Outputs a new empty Dictionary<TKey, TValue> typed as IDictionary<TKey, TValue>, so each run
 * gives the workflow its own dictionary instance.
 */
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Create Dictionary")]
    public class CreateDictionary<TKey, TValue> : CodeActivity
    {
        [Category("Output")]
        public OutArgument<IDictionary<TKey, TValue>> Dictionary { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            context.SetValue(Dictionary, new Dictionary<TKey, TValue>() as IDictionary<TKey, TValue>);

        }
    }
}
