/*
 * Contract with a single CleanUp operation that takes an expiration in days.
 */
namespace Valnonex.Contracts.Platform.Data
{
    public interface ICleanUpObsoleteObjectsEngine
    {
        void CleanUp(int expirationDays);
    }
}
