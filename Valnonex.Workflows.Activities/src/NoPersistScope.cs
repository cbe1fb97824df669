/*
 * Runs one Body activity inside a no-persist zone. Execute enters a NoPersistHandle before
 * scheduling Body, so the runtime does not persist the workflow instance while Body runs.
 */
using System.Activities;
using System.Activities.Tracking;
using System.Activities.Validation;
using System.ComponentModel;
using System.Runtime;

namespace Valnonex.Workflows.Activities
{
    public class NoPersistScope : NativeActivity
    {
        [DefaultValue(null)]
        public Activity Body { get; set; }

        /// <summary>
        /// Declared as an implementation variable, so the handle belongs to this activity and is
        /// not visible to Body.
        /// </summary>
        readonly Variable<NoPersistHandle> _noPersistHandle;

        public NoPersistScope()
        {
            this._noPersistHandle = new Variable<NoPersistHandle>();
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.AddChild(this.Body);
            metadata.AddImplementationVariable(this._noPersistHandle);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // With no Body the activity completes at once and never enters the no-persist zone.
            if (this.Body != null)
            {
                NoPersistHandle handle;

                handle = this._noPersistHandle.Get(context);
                handle.Enter(context);

                context.ScheduleActivity(this.Body);
            }
        }
    }
}
