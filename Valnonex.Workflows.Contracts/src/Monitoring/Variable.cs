/*
 * Captured argument or variable in a tracking record, with name, type text and value.
 */
using System;

namespace Valnonex.Workflows.Contracts.Monitoring
{
    public class Variable : MarshalByRefObject
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public VariableType VariableType { get; set; }

        public object Value { get; set; }
    }
}
