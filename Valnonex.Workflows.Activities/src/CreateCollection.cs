/*
 * Outputs a new empty Collection<TValue> typed as ICollection<TValue>, so each run gives the
 * workflow a fresh collection instance.
 */
using System.Activities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Create Collection")]
    public class CreateCollection<TValue> : CodeActivity
    {
        [Category("Output")]
        public OutArgument<ICollection<TValue>> Collection { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            context.SetValue(Collection, new Collection<TValue>() as ICollection<TValue>);
        }
    }
}
