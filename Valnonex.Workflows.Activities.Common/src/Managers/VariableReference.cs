/*
 * Wraps a workflow designer ModelItem for a variable as a ReferenceItem. It exposes the item's
 * name and current value, and takes the value type from the variable's generic argument.
 */
using System;
using System.Activities.Presentation.Model;
using System.Linq;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public sealed class VariableReference : ReferenceItem
    {


        #region Public properties
        public VariableReference(ModelItem variableModelItem)
        {
            VariableModelItem = variableModelItem;
        }
        public ModelItem VariableModelItem { get; private set; }

        public override string Name
        {
            get { return VariableModelItem.Name; }
        }

        #endregion Public properties

        #region Public methods
        public override object GetCurrentValue()
        {
            return VariableModelItem.GetCurrentValue();
        }

        /// <summary>
        /// Expects the current value to be a closed generic such as Variable&lt;int&gt; and returns
        /// int; a non-generic value makes First() throw InvalidOperationException.
        /// </summary>
        public override Type GetValueType()
        {
            // The type of a variable is defined b< the branches type.
            //E.g. Type:"System.Activities.Presentation.Model.ModelItem, System.Activities.Presentation, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
            Type type = this.VariableModelItem.GetCurrentValue().GetType();
            // e.g. Type Variable<T> -> val T

            return type.GetGenericArguments().First();
        }
        #endregion Public methods
    }
}
