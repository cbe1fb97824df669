/*
 * Named bookmark stored per instance, with its serialized value and value type text.
 */
namespace Valnonex.Workflows.Contracts.Models
{
    public class BookmarkInfo
    {
        public string Name { get; set; }

        public string SerializedValue { get; set; }

        public string ValueType { get; set; }
    }
}
