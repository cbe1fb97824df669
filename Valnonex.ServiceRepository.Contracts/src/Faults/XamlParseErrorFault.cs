/*
 * A fault that adds nothing to the base message and code. Unlike its base, it carries no
 * DataContract attribute.
 */
namespace Valnonex.ServiceRepository.Contracts.Faults
{
    public class XamlParseErrorFault : FaultWithMessage
    {

    }
}
