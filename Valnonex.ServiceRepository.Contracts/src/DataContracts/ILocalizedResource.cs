/*
 * Implemented by resources that carry a settable array of supported culture values.
 */
namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    public interface ILocalizedResource
    {
        #region Properties

        int[] SupportedCultures { get; set; }

        #endregion
    }
}
