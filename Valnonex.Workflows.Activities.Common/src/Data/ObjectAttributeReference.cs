/*
 * Pairs an expression with the variable name and Type that receive its result; ToString renders
 * "name: expression".
 */
using System;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ObjectAttributeReference
    {
        public ObjectAttributeReference() { }
        public string Expression { get; set; }
        public string ResultVariableName { get; set; }
        public Type ResultType { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", ResultVariableName, Expression);
        }
    }
}
