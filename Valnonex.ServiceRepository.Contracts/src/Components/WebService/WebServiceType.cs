/*
 * Kinds of web service: WCF SOAP, WCF REST or Web API, numbered 0 to 2.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.WebService
{
    public enum WebServiceType
    {
        WcfSoap,
        WcfRest,
        WebApi
    }
}
