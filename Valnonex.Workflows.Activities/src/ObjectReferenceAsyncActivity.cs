/*
 * Adds the shared ValidationBase checks to every async activity built on this base, after the base
 * class has cached its metadata.
 */
using System.Activities;
using Valnonex.Workflows.Activities.Validation;
namespace Valnonex.Workflows.Activities
{
    public abstract class ObjectReferenceAsyncActivity : AsyncActivityBase
    {
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            ValidationBase.ValidateActivity(this, metadata);
        }
    }
}
