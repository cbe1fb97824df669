namespace Valnonex.Web.UI.Controls.Utility
{
    /// <summary>JSON of plain objects (their public properties) for the client scripts, and back.</summary>
    public class JavaScriptSerializer : IJsonSerializer
    {
        private readonly System.Web.Script.Serialization.JavaScriptSerializer _serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

        public string ToJson(object value)
        {
            return _serializer.Serialize(value);
        }

        public T GetJsonData<T>(string json)
        {
            return _serializer.Deserialize<T>(json);
        }
    }
}
