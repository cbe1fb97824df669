/*
 * Serializes tracking objects to a string or byte buffer; Init sets the length limit.
 */
namespace Valnonex.Workflows.Contracts.Monitoring
{
    public interface ITrackingObjectSerializer
    {
        void Init(int maxLength);
        string Serialize(object trackingObject);
        void Serialize(object trackingObject, byte[] target, out int lastPosition);
    }
}
