using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.DataSource.HistoryDataSource
{
    /// <summary>
    /// History data pushed to the dashboard service.
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class HistoryData
    {
    }
}
