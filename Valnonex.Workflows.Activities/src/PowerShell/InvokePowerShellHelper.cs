/*
 * Supports an outer Invoke PowerShell activity's metadata step. It declares the outer activity's
 * Input, Errors, parameters and variables as runtime arguments and rebuilds the inner step's
 * parameter and variable dictionaries to match. Each child entry keeps the outer entry's key, type
 * and direction, and its expression names the outer argument. Because the link between the two
 * levels is by name, renaming a key on one side only breaks it.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace Valnonex.Workflows.Activities.PowerShell
{
    /// <summary>
    /// Metadata work of the Invoke PowerShell activity: registers its arguments and hands each
    /// parameter and variable on to the inner step as an argument that refers to the outer one by
    /// name.
    /// </summary>
    internal static class InvokePowerShellHelper
    {
        public static void CacheMetadataHelper(ActivityMetadata metadata, InArgument<IEnumerable> input, OutArgument<Collection<ErrorRecord>> errors, string script, string displayName)
        {
            AddArgument(metadata, "Input", typeof(IEnumerable), ArgumentDirection.In, input);
            AddArgument(metadata, "Errors", typeof(Collection<ErrorRecord>), ArgumentDirection.Out, errors);

            // A blank or whitespace-only script adds a validation error naming the activity, which
            // keeps the workflow from running. Input and Errors are registered before this check
            // either way.
            if (string.IsNullOrWhiteSpace(script))
            {
                metadata.AddValidationError(string.Format("Activity '{0}': the PowerShell script is not set.", displayName));
            }
        }

        public static void CacheParameters(ActivityMetadata metadata, IDictionary<string, InArgument> parameters, Dictionary<string, InArgument> childParameters)
        {
            // The child dictionary is rebuilt from scratch because metadata can be cached more
            // than once, and Dictionary.Add would throw on a key that is already present.
            childParameters.Clear();
            foreach (var parameter in parameters)
            {
                AddArgument(metadata, parameter.Key, parameter.Value.ArgumentType, ArgumentDirection.In, parameter.Value);
                // Argument.Create with the In direction yields an InArgument, so the cast holds.
                childParameters.Add(parameter.Key, (InArgument)CreateChildArgument(parameter.Key, parameter.Value.ArgumentType, ArgumentDirection.In));
            }
        }

        public static void CacheVariables(ActivityMetadata metadata, IDictionary<string, Argument> variables, Dictionary<string, Argument> childVariables)
        {
            childVariables.Clear();
            foreach (var variable in variables)
            {
                AddArgument(metadata, variable.Key, variable.Value.ArgumentType, variable.Value.Direction, variable.Value);
                childVariables.Add(variable.Key, CreateChildArgument(variable.Key, variable.Value.ArgumentType, variable.Value.Direction));
            }
        }

        private static void AddArgument(ActivityMetadata metadata, string name, Type type, ArgumentDirection direction, Argument argument)
        {
            var runtimeArgument = new RuntimeArgument(name, type, direction);
            metadata.Bind(argument, runtimeArgument);
            metadata.AddArgument(runtimeArgument);
        }

        /// <summary>
        /// An In argument reads the outer argument's value; Out and InOut arguments write through to it.
        /// </summary>
        private static Argument CreateChildArgument(string name, Type type, ArgumentDirection direction)
        {
            Argument argument = Argument.Create(type, direction);
            // An In child uses ArgumentValue<T> to read the named argument. Out and InOut children
            // need ArgumentReference<T>, a location the inner step can write to. The generic type
            // is closed over the runtime type, so an Int32 variable gets ArgumentReference<Int32>,
            // built with the name as its constructor argument.
            Type expressionType = direction == ArgumentDirection.In ? typeof(ArgumentValue<>) : typeof(ArgumentReference<>);
            argument.Expression = (ActivityWithResult)Activator.CreateInstance(expressionType.MakeGenericType(type), name);
            return argument;
        }
    }
}
