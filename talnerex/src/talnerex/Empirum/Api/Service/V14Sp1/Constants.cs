/*
 * Holds one fault message constant, which differs from the V12Sp1 text by having dots in place of
 * its parentheses and apostrophe.
 */
namespace talnerex.Empirum.Api.Service.V14Sp1 {
    public static class Constants {
        public const string SoftwareNotFoundFaultMessage = "Software.-class. doesn.t exist";
    }
}
