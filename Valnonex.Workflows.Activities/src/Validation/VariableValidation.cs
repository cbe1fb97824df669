/*
 * Checks that an expression bound to an activity argument names a variable that exists in the
 * workflow. It gathers the property names of the root DynamicActivity and the variable names of
 * Flowchart activities. It then reads the expression text from a Visual Basic reference or value
 * through a generic helper invoked by reflection. A value error is reported when that text is
 * non-empty and not among the gathered names.
 */
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.VisualBasic.Activities;

namespace Valnonex.Workflows.Activities.Validation
{
    class VariableValidation : ValidationBase
    {
        NativeActivityMetadata _metadata;
        readonly PropertyInfo _propertyInfo;
        readonly object _expression;
        readonly object _property;

        /// <summary>
        /// Filled by PrepareVariables on each Validate call; the Contains checks keep each name
        /// once.
        /// </summary>
        readonly List<string> _variables = new List<string>();

        public VariableValidation(NativeActivityMetadata metadata, PropertyInfo propertyInfo, object property, object expression)
        {
            _metadata = metadata;
            _propertyInfo = propertyInfo;
            _expression = expression;
            _property = property;
        }

        public override bool Validate()
        {
            // When nothing is bound there is nothing to check, so the property counts as valid.
            if (_property == null || _expression == null) return true;

            PrepareVariables();
            // The argument's generic type closes GetVariableName, for example Guid[] for an
            // OutArgument<Guid[]>, so that its type tests can match; the expression must be an
            // ActivityWithResult or Invoke throws.
            MethodInfo getVariableintMethod = GetType().GetMethod("GetVariableName").MakeGenericMethod(_propertyInfo.PropertyType.GetGenericArguments()[0]);
            string varName = getVariableintMethod.Invoke(null, new object[] { _expression }) as string;

            // The whole expression text is compared, so anything other than a bare variable name,
            // such as "a + 1", is reported as not found.
            if (!string.IsNullOrEmpty(varName) && !_variables.Contains(varName))
            {
                AddValueValidationError(_metadata, _propertyInfo, varName);
                return false;
            }
            return true;
        }

        void PrepareVariables()
        {
            if (_metadata.Environment.Root is DynamicActivity && (_metadata.Environment.Root as DynamicActivity).Properties != null)
            {
                foreach (DynamicActivityProperty prop in (_metadata.Environment.Root as DynamicActivity).Properties)
                {
                    if (!_variables.Contains(prop.Name))
                    {
                        _variables.Add(prop.Name);
                    }
                }
            }

            // Variables are read only from Flowchart activities in the list returned for the root;
            // other containers such as Sequence contribute nothing.
            IEnumerable<Activity> activityList = WorkflowInspectionServices.GetActivities(_metadata.Environment.Root);
            foreach (Activity activity in activityList)
            {
                if (activity is Flowchart)
                {
                    System.Collections.ObjectModel.Collection<Variable> variables = (activity as Flowchart).Variables;
                    foreach (Variable roorWflvariable in variables)
                    {
                        if (!_variables.Contains(roorWflvariable.Name))
                        {
                            _variables.Add(roorWflvariable.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the empty string when the expression is neither type, which Validate treats as
        /// valid.
        /// </summary>
        public static string GetVariableName<T>(ActivityWithResult expression)
        {
            string variableName = string.Empty;
            if (expression is VisualBasicReference<T>)
            {
                variableName = ((VisualBasicReference<T>)(object)expression).ExpressionText;
            }
            if (expression is VisualBasicValue<T>)
            {
                variableName = ((VisualBasicValue<T>)(object)expression).ExpressionText;
            }
            return variableName;
        }
    }
}
