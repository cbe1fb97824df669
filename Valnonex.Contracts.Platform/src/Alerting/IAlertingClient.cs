/*
 * Contract for sending one alert, described by an AlertingOperationInfo.
 */
using Valnonex.Contracts.Platform.General;

namespace Valnonex.Contracts.Platform.Alerting
{
    public interface IAlertingClient
    {
        void Send(AlertingOperationInfo alertInfo);
    }
}
