using System.ServiceModel;
using Valnonex.ServiceRepository.Contracts.Faults;

namespace talnerex.SPS.Utility
{
    /// <summary>
    /// Reads a service fault for the page text "Fault.&lt;code&gt;": its code and the values the text
    /// is formatted with (the fault's message).
    /// </summary>
    public static class ExceptionHelper
    {
        public static string GetCode(FaultException<FaultWithMessage> fault)
        {
            return fault.Detail == null ? string.Empty : fault.Detail.Code;
        }

        public static object[] GetArguments(FaultException<FaultWithMessage> fault)
        {
            return new object[] { fault.Detail == null ? fault.Message : fault.Detail.Message };
        }
    }
}
