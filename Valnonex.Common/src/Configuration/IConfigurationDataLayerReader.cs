/*
 * Base reader contract. The factory calls Reload while IsInitialized is false and rejects an empty
 * ClassName.
 */
namespace Valnonex.Common.Configuration
{
    public interface IConfigurationDataLayerReader
    {
        /// <summary>
        /// Обновить содержимое
        /// </summary>
        void Reload();
        bool IsInitialized { get; }
        string ClassName { get; }
    }
}
