/*
 * HTTP verbs with None as 0; Get through Delete take 1 to 4.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.WebService
{
    public enum HttpMethod
    {
        None = 0,
        Get,
        Post,
        Put,
        Delete
    }
}
