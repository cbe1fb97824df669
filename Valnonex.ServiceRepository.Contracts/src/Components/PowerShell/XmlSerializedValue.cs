/*
 * Converts values to and from a pair of type name and string payload so they can travel as text.
 * SerializeValue turns PSObject values, single or array, into JSON of their property dictionaries,
 * and anything else into XmlSerializer output. DeserializeValue reverses this, rebuilding
 * PSObjects as note-property bags and resolving other types by name. The dictionary helpers apply
 * this per entry, and GetValue also accepts a Json.NET JObject that has TypeName and Value keys,
 * the shape an XmlSerializedValue takes when Json.NET reads it back as an untyped object.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.PowerShell
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Xml;
    using System.Xml.Serialization;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class XmlSerializedValue
    {
        #region Public Properties

        public string TypeName { get; set; }

        public string Value { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// A null dictionary yields null. Keys are kept as they are, and each value becomes an
        /// XmlSerializedValue, or null for a null value.
        /// </summary>
        public static Dictionary<string, object> SerializeValuesDictionary(Dictionary<string, object> values)
        {
            return values?.ToDictionary(a => a.Key, a => (object)SerializeValue(a.Value));
        }

        /// <summary>
        /// Values that are neither an XmlSerializedValue nor a JObject shaped like one pass through
        /// unchanged.
        /// </summary>
        public static Dictionary<string, object> DeserializeValuesDictionary(Dictionary<string, object> values)
        {
            return values?.ToDictionary(a => a.Key, a => GetValue(a.Value));
        }


        private static object GetValue(object value)
        {
            if (value == null)
                return null;

            var xmlSerializedValue = value as XmlSerializedValue;
            if (xmlSerializedValue != null)
                return DeserializeValue(xmlSerializedValue);

            // A JObject is treated as serialized only if it has both keys. For example, an object
            // with TypeName and Value is converted and deserialized, while one with only Value is
            // returned as the JObject itself.
            var jObject = value as JObject;
            return (jObject != null && jObject.ContainsKey("TypeName") && jObject.ContainsKey("Value")) ? DeserializeValue(jObject.ToObject<XmlSerializedValue>()) : value;
        }

        /// <summary>
        /// A null value gives null. The PSObject check compares exact runtime types, so subclasses
        /// are not matched there.
        /// </summary>
        public static XmlSerializedValue SerializeValue(object value)

        {
            if (value == null)
            {
                return null;
            }

            // An object[] takes the PSObject path only when its first element is exactly a
            // PSObject. An empty object[] has a null first element and falls through to
            // XmlSerializer.
            if (value.GetType() == typeof(PSObject) ||
                value.GetType() == typeof(PSObject[]) ||
                (value.GetType() == typeof(object[]) && ((object[])value).FirstOrDefault()?.GetType() == typeof(PSObject)))
            {
                // Single objects are tagged with the PSObject full name and arrays with the
                // PSObject[] full name, so DeserializeValue can tell them apart by "[]". Both
                // payloads are JSON, not XML.
                return !value.GetType().IsArray
                           ? new XmlSerializedValue
                           {
                               TypeName = typeof(PSObject).FullName,
                               Value = JsonConvert.SerializeObject(ToPsDictionary((PSObject)value))
                           }
                           : new XmlSerializedValue
                           {
                               TypeName = typeof(PSObject[]).FullName,
                               Value = JsonConvert.SerializeObject(
                                   ((Array)value).Cast<PSObject>().Select(ToPsDictionary).ToArray())
                           };
            }

            // The serializer is built for the runtime type, and that type's full name is stored so
            // that DeserializeValue can build the matching serializer.
            var serializer = new XmlSerializer(value.GetType());

            using (var stringWriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stringWriter))
                {
                    serializer.Serialize(writer, value);
                    return new XmlSerializedValue
                    {
                        TypeName = value.GetType().FullName,
                        Value = stringWriter.ToString()
                    };
                }
            }
        }

        public static object DeserializeValue(XmlSerializedValue value)
        {
            // A missing object, type name or payload gives null rather than an exception.
            if (value == null || value.TypeName == null || value.Value == null)
            {
                return null;
            }

            // The match is by substring, so any type name containing "PSObject" takes this path.
            // "[]" then selects an array, so "System.Management.Automation.PSObject[]" comes back
            // as PSObject[].
            if (value.TypeName.Contains("PSObject"))
            {
                return (value.TypeName.Contains("[]")
                           ? (object)JsonConvert.DeserializeObject<Dictionary<string, object>[]>(value.Value)
                                 .Select(ToPsObject)
                                 .ToArray()
                           : ToPsObject(JsonConvert.DeserializeObject<Dictionary<string, object>>(value.Value)));
            }

            // The lookup tries Type.GetType first, then each assembly loaded in the current
            // AppDomain, then a final Type.GetType that throws if the name is still unresolved.
            // The AppDomain scan is what finds the non-assembly-qualified full names that
            // SerializeValue stores.
            Type t = Type.GetType(value.TypeName, false)
                     ?? AppDomain.CurrentDomain.GetAssemblies()
                            .Select(a => a.GetType(value.TypeName, false))
                            .FirstOrDefault(x => x != null)
                     ?? Type.GetType(value.TypeName, true);
            var serializer = new XmlSerializer(t);

            using (var stringReader = new StringReader(value.Value))
            {
                using (var reader = XmlReader.Create(stringReader))
                {
                    return serializer.Deserialize(reader);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Flattens a PSObject into name/value pairs. A PSCustomObject contributes all its
        /// properties, a wrapped Hashtable contributes its entries with keys turned to strings, and
        /// anything else goes through the loop below.
        /// </summary>
        private static Dictionary<string, object> ToPsDictionary(PSObject psObject)
        {
            var psCustomObject = psObject.BaseObject as PSCustomObject;
            var hashtable = psObject.BaseObject as Hashtable;
            var dict = psCustomObject != null
                           ? psObject.Properties.ToDictionary(property => property.Name, property => property.Value)
                           : (hashtable != null
                                  ? hashtable.Cast<DictionaryEntry>()
                                        .ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value)
                                  : new
                                    Dictionary<string, object>());
            // For other base objects, the empty dictionary from the ternary is replaced here. Only
            // properties whose TypeNameOfValue resolves through Type.GetType are kept.
            if (psCustomObject == null && hashtable == null)
            {
                dict = new Dictionary<string, object>();
                foreach (var property in psObject.Properties.Where(
                    p => Type.GetType(p.TypeNameOfValue, false) != null))
                {
                    // An alias is stored under the member it refers to, so the first entry for
                    // that member wins. If that name is already present, control falls to the
                    // generic check below, which uses the alias's own name.
                    if (property is PSAliasProperty)
                    {
                        var aliasProperty = (PSAliasProperty)property;
                        if (!dict.ContainsKey(aliasProperty.ReferencedMemberName))
                        {
                            dict.Add(aliasProperty.ReferencedMemberName, ToDictionaryValue(aliasProperty));
                            continue;
                        }
                    }
                    else if (property is PSProperty)
                    {
                        // A property is added under its own name only once; later properties with
                        // the same name are skipped.
                        var caseSensitiveProperty = (PSProperty)property;
                        if (dict.ContainsKey(caseSensitiveProperty.Name))
                            continue;
                        dict.Add(caseSensitiveProperty.Name, ToDictionaryValue(caseSensitiveProperty));
                        continue;
                    }

                    if (!dict.ContainsKey(property.Name))
                        dict.Add(property.Name, ToDictionaryValue(property));
                }
            }
            return dict;
        }

        /// <summary>
        /// Each entry becomes a PSNoteProperty, so the rebuilt object holds only note properties
        /// with the values as Json.NET produced them, not the original base object.
        /// </summary>
        private static PSObject ToPsObject(Dictionary<string, object> currentDictionary)
        {
            var psObject = new PSObject();
            foreach (string key in currentDictionary.Keys)
            {
                psObject.Properties.Add(new PSNoteProperty(key, currentDictionary[key]));
            }
            return psObject;
        }

        /// <summary>
        /// Reading a property value can throw. Any exception becomes null, so one failing property
        /// does not stop the whole conversion.
        /// </summary>
        internal static object ToDictionaryValue(PSPropertyInfo info)
        {
            try
            {
                return info.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
