/*
 * Json.NET converter that writes a parameter collection as an array of key/value pairs. Each key
 * is the concrete class name, and each value is that parameter serialized to its own JSON string.
 * Reading reverses this by mapping each key back to one of the five known parameter classes, so a
 * pair keyed JournalEntryPickupValueParameter is rebuilt as that class.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	#endregion Using Directives

	public class JournalEntryParameterCollectionConverter : JsonConverter
	{
		#region Public Methods and Operators

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(JournalEntryParameterCollection);
		}

		public override object ReadJson(
			JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var jParameterEntries = JArray.Load(reader);
			if (jParameterEntries == null)
			{
				return null;
			}

			var parameterList = JsonConvert.DeserializeObject<KeyValuePair<string, string>[]>(jParameterEntries.ToString());
			if (parameterList == null)
			{
				return null;
			}

			var collection = new JournalEntryParameterCollection();

			// cache type manager
			var typeManager = new Dictionary<string, Type>(
				new[]
				{
					typeof (JournalEntryParameter),
					typeof (JournalEntryDataObjectParameter),
					typeof (JournalEntryAttachmentParameter),
					typeof (JournalEntryPickupValueParameter),
					typeof (JournalEntryResourceStringParameter)
				}.ToDictionary(t => t.Name, t => t));

			// Pairs whose key names no known class are skipped without error, while a duplicate
			// parameter name still throws from the collection's Add.
			foreach (var parameter in parameterList)
			{
				Type type;
				if (!typeManager.TryGetValue(parameter.Key, out type))
				{
					continue;
				}

				var item = (JournalEntryParameterBase)JsonConvert.DeserializeObject(parameter.Value, type);
				collection.Add(item);
			}

			return collection;
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Writes nothing when value is not a JournalEntryParameterCollection.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var collection = value as JournalEntryParameterCollection;
			if (collection != null)
			{
				var data =
					(from p in collection
						select new KeyValuePair<string, string>(p.GetType().Name, JsonConvert.SerializeObject(p))).ToArray();

				serializer.Serialize(writer, data);
			}
		}
		#endregion
	}
}
