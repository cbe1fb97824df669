/*
 * Adds the attribute values from before a change to an object action context and reads them back
 * by attribute name. One overload throws when the attribute is absent; the other returns a default
 * value supplied by the caller.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ComplianceRuleObjectActionContext : ObjectActionContext
    {

        [DataMember]
        public WorkflowArgument[] BeforeData { get; set; }


        public T GetBeforeData<T>(string attrName)
        {
            return GetBeforeDataImpl<T>(attrName, true);
        }

        public T GetBeforeData<T>(string attrName, T defaultValue)
        {
            return GetBeforeDataImpl<T>(attrName, false, defaultValue);
        }

        private T GetBeforeDataImpl<T>(string attrName, bool throwException, T defaultValue = default(T))
        {
            if (BeforeData != null)
            {
                // Names are matched without regard to case under the current culture. If names
                // repeat, the first match wins.
                WorkflowArgument BeforeValue = BeforeData.FirstOrDefault(data => String.Compare(data.Name, attrName, StringComparison.CurrentCultureIgnoreCase) == 0);
                if (BeforeValue != null)
                {
                    // A null stored value returns the default, even from the throwing overload,
                    // where that default is default(T). A non-null value of another type makes the
                    // cast throw InvalidCastException.
                    return (BeforeValue.Value == null) ? defaultValue : (T)BeforeValue.Value;
                }
            }

            // A null BeforeData array is treated the same as a missing attribute.
            if (throwException)
            {
                throw new InvalidDataException(String.Format("Before Value of attribute {0} is not found in Compliance Rule Context", attrName));
            }
            return defaultValue;
        }

    }
}
