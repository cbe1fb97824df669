/*
 * Collects the variables, delegate arguments and workflow arguments visible from one activity in a
 * workflow designer model, keyed by name, and creates new variables in the outermost Variables
 * collection. GetVariables walks from the activity up through its parents, so a name declared
 * closer to the activity shadows the same name further out. AddArguments then appends the
 * ActivityBuilder's arguments whose names are still free. GetWorkflowComponentId builds on
 * GetAllVariables and CreateVariable to read or create a component id variable. The outermost
 * collection is cached per instance after it is first found.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Valnonex.Workflows.Activities.Common.Managers
{
    public class WorkflowVariableManager
    {
        #region Members
        /// <summary>
        /// Names removed from the GetVariables result unless includeTechnicalVariables is true.
        /// </summary>
        private static readonly string[] _technicalVariableNames = new string[]
                                                                     {
                                                                         WorkflowConstants.VariableNames.WorkflowComponentId

                                                                     };

        #endregion Members

        public ModelItem ActivityModelItem { get; private set; }

        public WorkflowVariableManager(ModelItem modelItem)
        {
            ActivityModelItem = modelItem;
        }

        /// <summary>
        /// Filled by GetTopVariablesCollection and never reset in this class, so later calls reuse
        /// the first collection found.
        /// </summary>
        private ModelItemCollection _topScopeVariableCollection;

        /// <summary>
        /// Walks from modelItem to the root, overwriting the field at each level that has a
        /// Variables collection, so the outermost one wins. Once cached, the argument is ignored;
        /// if none is found it returns null and the next call searches again.
        /// </summary>
        private ModelItemCollection GetTopVariablesCollection(ModelItem modelItem)
        {

            if (_topScopeVariableCollection != null)
            {
                return _topScopeVariableCollection;
            }

            for (ModelItem current = modelItem; current != null; current = current.Parent)
            {
                ModelProperty property = current.Properties["Variables"];
                if ((property != null) && (property.Collection != null))
                {
                    _topScopeVariableCollection = property.Collection;
                }
            }

            return _topScopeVariableCollection;
        }



        /// <summary>
        /// Returns the Guid held in the component id variable's Literal&lt;string&gt; default. A
        /// fresh random Guid is returned when that default is not a literal or not 36 characters
        /// long. When the variable is missing, it is created with the new Guid as its default.
        /// </summary>
        public Guid GetWorkflowComponentId()
        {
            //get all available variables
            Dictionary<string, ReferenceItem> variables = this.GetAllVariables();
            Guid retVal = Guid.NewGuid();
            ReferenceItem referenceItem;
            // GetAllVariables includes technical variables, so this lookup can see the id
            // variable.
            if (variables.TryGetValue("_m42WorkflowComponentId", out referenceItem))
            {
                // A same-named entry whose value is not a Variable<string> causes an exception
                // rather than a new id.
                var variable = referenceItem.GetCurrentValue() as Variable<string>;
                if (variable == null)
                {
                    throw new Exception(string.Format("Variable '{0}' has a wrong type. Variable<string> is expected", WorkflowConstants.VariableNames.WorkflowComponentId));
                }


                var literal = variable.Default as Literal<string>;
                if (literal != null)
                {
                    // 36 characters is the length of the hyphenated 8-4-4-4-12 Guid form; other
                    // lengths are skipped without error and the random Guid is returned.
                    if (literal.Value.Length == 36)
                    {
                        try
                        {
                            retVal = new Guid(literal.Value);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Failed to convert default value of the variable '{0}' to Guid. \nException: {1}", WorkflowConstants.VariableNames.WorkflowComponentId, ex.Message));
                        }
                    }
                }
            }
            else
            {
                //create variable
                var workflowComponentIdVariable = this.CreateVariable<string>(WorkflowConstants.VariableNames.WorkflowComponentId);
                // CreateVariable returns null when no Variables collection exists above the
                // activity; the returned Guid is then not stored anywhere.
                if (workflowComponentIdVariable != null)
                {
                    workflowComponentIdVariable.Default = new Literal<string>(retVal.ToString());
                }
            }

            return retVal;
        }

        public Dictionary<string, ReferenceItem> GetAllVariables()
        {
            return this.GetVariables(null, null, true);
        }

        /// <summary>
        /// Collects from the innermost scope outward, and the first name found wins. A null
        /// argumentDirection skips delegate arguments and workflow arguments entirely, leaving only
        /// variables. filterValueType is applied through TypeMatches.
        /// </summary>
        public Dictionary<string, ReferenceItem> GetVariables(ArgumentDirection? argumentDirection = null, Type filterValueType = null, bool includeTechnicalVariables = false)
        {
            Dictionary<string, ReferenceItem> variables = new Dictionary<string, ReferenceItem>();
            for (ModelItem current = ActivityModelItem; current != null; current = current.Parent)
            {
                ModelProperty property = current.Properties["Variables"];
                if ((property != null) && (property.Collection != null))
                {
                    foreach (ModelItem modelItem in property.Collection)
                    {
                        Variable variable = modelItem.GetCurrentValue() as Variable;
                        // Model items whose value is not a Variable are ignored.
                        if (variable == null) continue;
                        if (!TypeMatches(filterValueType, variable.Type)) continue;
                        ModelProperty nameProperty = modelItem.Properties["Name"];
                        // Entries without a Name are skipped, and names already added from an
                        // inner scope are not replaced.
                        if ((nameProperty != null) && (nameProperty.Value != null) && !variables.ContainsKey(nameProperty.Value.ToString()))
                        {
                            variables.Add(nameProperty.Value.ToString(), new VariableReference(modelItem));
                        }
                    }
                }
                // Delegate arguments are gathered only when the current item is an ActivityAction
                // with one type parameter, from its DelegateInArgument<> properties.
                if (current.ItemType.IsGenericType && (current.ItemType.GetGenericTypeDefinition() == typeof(ActivityAction<>)))
                {
                    foreach (ModelProperty actionProperty in current.Properties)
                    {
                        if (actionProperty.PropertyType.IsGenericType && (actionProperty.PropertyType.GetGenericTypeDefinition() == typeof(DelegateInArgument<>)))
                        {
                            DelegateArgument delegateArgument = actionProperty.ComputedValue as DelegateArgument;
                            if (delegateArgument != null)
                            {
                                // Direction filter: In excludes Out arguments, Out excludes In
                                // arguments, and InOut accepts every direction. For example, a
                                // request for In keeps In and InOut arguments and skips Out ones.
                                if (!argumentDirection.HasValue)
                                {
                                    continue;
                                }
                                if ((argumentDirection.Value == ArgumentDirection.In) && (delegateArgument.Direction == ArgumentDirection.Out))
                                {
                                    continue;
                                }
                                if ((argumentDirection.Value == ArgumentDirection.Out) && (delegateArgument.Direction == ArgumentDirection.In))
                                {
                                    continue;
                                }
                                if (TypeMatches(filterValueType, delegateArgument.Type) && !variables.ContainsKey(delegateArgument.Name))
                                {
                                    variables.Add(delegateArgument.Name, new DelegateArgumentReference(delegateArgument));
                                }
                            }
                        }
                    }
                }
            }
            // Runs after every scope is scanned, so variables and delegate arguments shadow
            // workflow arguments of the same name.
            this.AddArguments(variables, argumentDirection, filterValueType);
            // Runs after arguments are added, so an argument with a technical name is removed as
            // well.
            if (!includeTechnicalVariables)
            {
                foreach (string technicalVariableName in _technicalVariableNames)
                {
                    if (variables.ContainsKey(technicalVariableName))
                    {
                        variables.Remove(technicalVariableName);
                    }
                }
            }
            return variables;
        }

        public Type GetVariableValueType(string variableName)
        {
            // InOut admits arguments of every direction, so any visible variable or argument can
            // be resolved; technical variables are excluded. Returns null for an unknown name.
            Dictionary<string, ReferenceItem> variables = this.GetVariables(new ArgumentDirection?(ArgumentDirection.InOut), null, false);
            ReferenceItem referenceItem;
            if (variables.TryGetValue(variableName, out referenceItem))
            {
                return referenceItem.GetValueType();
            }
            else return null;
        }


        /// <summary>
        /// Does nothing when no direction is given, when there is no activity, or when the model
        /// root is not an ActivityBuilder.
        /// </summary>
        private void AddArguments(IDictionary<string, ReferenceItem> variables, ArgumentDirection? argumentDirection, Type filterValueType)
        {
            if (!(ActivityModelItem != null && argumentDirection.HasValue)) return;

            ActivityBuilder activityBuilder = ActivityModelItem.Root.GetCurrentValue() as ActivityBuilder;
            if (activityBuilder == null)
            {
                return;
            }

            foreach (DynamicActivityProperty dynamicActivityProperty in activityBuilder.Properties)
            {
                if (variables.ContainsKey(dynamicActivityProperty.Name))
                {
                    continue;
                }

                // Properties whose type is not an argument type get no direction and are skipped.
                ArgumentDirection? propertyDirection = GetArgumentDirection(dynamicActivityProperty.Type);
                if (!propertyDirection.HasValue)
                {
                    continue;
                }
                if ((argumentDirection.Value == ArgumentDirection.In) && (propertyDirection.Value == ArgumentDirection.Out))
                {
                    continue;
                }
                if ((argumentDirection.Value == ArgumentDirection.Out) && (propertyDirection.Value == ArgumentDirection.In))
                {
                    continue;
                }
                // Argument types are compared by their first generic argument, e.g.
                // InArgument<int> is matched as int.
                if (TypeMatches(filterValueType, dynamicActivityProperty.Type.GetGenericArguments()[0]))
                {
                    variables.Add(dynamicActivityProperty.Name, new DynamicActivityPropertyReference(dynamicActivityProperty));
                }
            }
        }

        /// <summary>
        /// Throws on null. Returns In, Out or InOut for types deriving from InArgument, OutArgument
        /// or InOutArgument, e.g. InArgument&lt;string&gt; gives In. IsSubclassOf excludes the base
        /// type itself, so typeof(InArgument) gives null.
        /// </summary>
        public static ArgumentDirection? GetArgumentDirection(Type propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException("propertyType");
            }
            ArgumentDirection? retVal = null;
            if (propertyType.IsSubclassOf(typeof(InArgument)))
            {
                retVal = new ArgumentDirection?(ArgumentDirection.In);
            }
            else if (propertyType.IsSubclassOf(typeof(OutArgument)))
            {
                retVal = new ArgumentDirection?(ArgumentDirection.Out);
            }
            else if (propertyType.IsSubclassOf(typeof(InOutArgument)))
            {
                retVal = new ArgumentDirection?(ArgumentDirection.InOut);
            }
            return retVal;
        }

        /// <summary>
        /// A null requiredType matches anything. Otherwise the types must be equal, or for an
        /// interface requiredType, actualType must implement an interface of the same name; a
        /// generic interface also needs an equal first type argument. Example:
        /// IEnumerable&lt;string&gt; against List&lt;string&gt; finds "IEnumerable`1" with string
        /// on both sides and returns true. A required base class does not match its subclasses.
        /// </summary>
        public static bool TypeMatches(Type requiredType, Type actualType)
        {
            Type requiredInterface = null;
            if ((requiredType != null) && requiredType.IsInterface)
            {
                requiredInterface = requiredType;
            }
            bool implementsInterface = false;
            if (requiredInterface != null)
            {
                Type implementedInterface = actualType.GetInterface(requiredInterface.Name);
                if (implementedInterface != null)
                {
                    if (requiredInterface.IsGenericType)
                    {
                        implementsInterface = implementedInterface.GetGenericArguments()[0] == requiredInterface.GetGenericArguments()[0];
                    }
                    else
                    {
                        implementsInterface = true;
                    }
                }
            }
            return (requiredType == null) || (actualType == requiredType) || implementsInterface;
        }

        /// <summary>
        /// Takes a Variable&lt;T&gt; type such as typeof(Variable&lt;int&gt;) and invokes
        /// CreateVariable&lt;int&gt; by reflection. A non-generic variableType throws
        /// IndexOutOfRangeException, and null is returned when CreateVariable returns null.
        /// </summary>
        public Variable CreateNewVariable(string variableName, Type variableType)
        {
            MethodInfo method = base.GetType().GetMethod("CreateVariable").MakeGenericMethod(new Type[] { variableType.GetGenericArguments()[0] });
            object result = method.Invoke(this, new object[] { variableName });
            return result as Variable;
        }

        /// <summary>
        /// Adds the new variable to the outermost Variables collection without checking for an
        /// existing name. Returns null when no collection exists.
        /// </summary>
        public Variable<T> CreateVariable<T>(String variableName)
        {
            var modelItemCollection = GetTopVariablesCollection(ActivityModelItem);
            if (modelItemCollection != null)
            {
                var variable = new Variable<T>
                {
                    Name = variableName
                };
                modelItemCollection.Add(variable);
                return variable;
            }
            else return null;
        }
    }
}
