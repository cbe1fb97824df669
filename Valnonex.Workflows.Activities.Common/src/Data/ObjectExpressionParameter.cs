/*
 * Names an expression parameter bound to a variable and keeps the variable's type both as a Type
 * and as an assembly-qualified name string. VariableType is excluded from XML, so only the
 * TypeName string round-trips. The Type is resolved lazily from that string when first read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Valnonex.Workflows.Activities.Common.Data
{
    public class ObjectExpressionParameter
    {
        [XmlIgnore]
        private Type _variableType;

        [XmlIgnore]
        private string _typeName;

        public string Name { get; set; }
        public string VariableName { get; set; }
        public bool IsExpression { get; set; }
        public List<ObjectReference> ObjectReference { get; set; }

        [XmlIgnore]
        public Type VariableType
        {
            get
            {
                if (this._variableType == null && !string.IsNullOrWhiteSpace(this.TypeName))
                {
                    this._variableType = Type.GetType(this.TypeName);
                }

                return this._variableType;
            }

            set
            {
                this._variableType = value;
                // Setting TypeName resolves the name again, so the cached Type becomes the result
                // of Type.GetType on its own assembly-qualified name.
                this.TypeName = value == null ? null : value.AssemblyQualifiedName;
            }
        }

        public string TypeName
        {
            // A name that cannot be resolved is returned exactly as given. A name that resolves
            // reads back in full form: setting "System.Int32" returns Int32's assembly-qualified
            // name.
            get => this._variableType == null ? this._typeName : this._variableType.AssemblyQualifiedName;
            set
            {
                this._typeName = value;
                this._variableType = string.IsNullOrEmpty(value) ? null : Type.GetType(value);
            }
        }
    }
}
