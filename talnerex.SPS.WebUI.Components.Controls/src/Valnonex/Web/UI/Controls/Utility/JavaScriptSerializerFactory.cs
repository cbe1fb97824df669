namespace Valnonex.Web.UI.Controls.Utility
{
    /// <summary>Turns objects into the JSON the client scripts read, and client JSON back into objects.</summary>
    public interface IJsonSerializer
    {
        string ToJson(object value);

        T GetJsonData<T>(string json);
    }

    /// <summary>
    /// The JSON serializer of the web UI: GetJsonSerializer for plain objects (public properties).
    /// </summary>
    public static class JavaScriptSerializerFactory
    {
        public static IJsonSerializer GetJsonSerializer()
        {
            return new JavaScriptSerializer();
        }
    }
}
