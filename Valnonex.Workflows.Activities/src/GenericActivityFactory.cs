/*
 * Lets the workflow designer toolbox insert a TActivity: Create returns a new instance built by
 * its parameterless constructor. The factory class itself is not meant to run, so its Execute
 * always throws NotSupportedException.
 */
using System;
using System.Activities;
using System.Activities.Presentation.Metadata;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.View;
using System.Activities.Presentation.Toolbox;
using System.Activities.Presentation;
using System.Windows;

namespace Valnonex.Workflows.Activities
{
    public abstract class GenericActivityFactory<TActivity> : NativeActivity, System.Activities.Presentation.IActivityTemplateFactory
         where TActivity : Activity, new()
    {
        protected override void Execute(NativeActivityContext context)
        {
            throw new NotSupportedException("Activity factory should not be executed directly.");
        }

        public Activity Create(DependencyObject target)
        {
            return new TActivity();
        }
    }
}
