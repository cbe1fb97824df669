/*
 * Request carrying solution text, as a string, for which details are wanted.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class SolutionDetailsRequest
    {
        public string Solution { get; set; }
    }
}
