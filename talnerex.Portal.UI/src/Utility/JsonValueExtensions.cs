using System.IO;
using System.Json;
using System.Runtime.Serialization.Json;

namespace talnerex.Portal.UI.Utility
{
	/// <summary>
	/// Turns a data contract into a System.Json value, e.g. to hand it to a page's script as part of a
	/// JsonObject.
	/// </summary>
	public static class JsonValueExtensions
	{
		/// <summary>
		/// Serializes the value with the data contract JSON serializer (its [DataMember]s, by their
		/// contract names) and reads the text back as a JsonValue. Null gives null.
		/// </summary>
		public static JsonValue CreateFrom(this object value)
		{
			if (value == null)
			{
				return null;
			}

			using (MemoryStream stream = new MemoryStream())
			{
				new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
				stream.Position = 0;
				return JsonValue.Load(stream);
			}
		}
	}
}
