/*
 * Separates operation records (0, the default of BackgroundProcessInfo.Type) from message records
 * (1).
 */
namespace Valnonex.Contracts.Common.BackgroundProcessing
{
    public enum BackgroundProcessType
    {
        Operation = 0,
        Message = 1,
    }
}
