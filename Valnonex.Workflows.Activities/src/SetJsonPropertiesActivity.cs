/*
 * Each listed property's value is evaluated in the current context, converted to a JSON primitive
 * and stored under its name. When an input object is given, that same instance is changed and
 * passed to Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Activities;

using System.Json;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Sets the listed properties on the input JSON object, or on a new one when none is given, and
    /// outputs that object.
    /// </summary>
    public class SetJsonPropertiesActivity : ActivityBase
    {
        public SetJsonPropertiesActivity()
        {
            this.DisplayName = "Set JSON Properties";
        }

        [Category("Properties")]
        public List<ObjectExpressionParameter> Properties { get; set; }

        [Category("Properties")]
        [DisplayName("JSON Object")]
        public InArgument<JsonObject> Object { get; set; }

        [Category("Output")]
        [DisplayName("Result JSON Object")]
        public OutArgument<JsonObject> Result { get; set; }



        protected override void Execute(NativeActivityContext context)
        {
            JsonObject jObject = this.Object.Get(context);
            // A null input starts a fresh empty object, so Result is never null.
            if(jObject == null)
            {
                jObject = new JsonObject();
            }

            // Without a property list the object passes through unchanged.
            if (this.Properties != null)
            {
                foreach (var p in this.Properties)
                {
                    var value = GetParameterValue(p.Name, "Properties", context);

                    // Only string, int, bool, DateTime, decimal and Guid values keep their value;
                    // anything else, such as a null, a long or a double, is stored as an empty
                    // string. For example, the Int32 5 becomes the JSON number 5, while the Double
                    // 5.0 becomes "".
                    JsonPrimitive pValue = new JsonPrimitive("");
                    if (value is String)
                        pValue = new JsonPrimitive((String)value);
                    else if (value is Int32)
                        pValue = new JsonPrimitive((Int32)value);
                    else if (value is Boolean)
                        pValue = new JsonPrimitive((Boolean)value);
                    else if (value is DateTime)
                        pValue = new JsonPrimitive((DateTime)value);
                    else if (value is Decimal)
                        pValue = new JsonPrimitive((Decimal)value);
                    else if (value is Guid)
                        pValue = new JsonPrimitive((Guid)value);

                    // The indexer is used rather than Add, so a name already present in the object
                    // is overwritten in place.
                    jObject[p.Name] = pValue;
                }
            }

            this.Result.Set(context, jObject);
        }
    }
}
