/*
 * The audience entries of one object, together with overall unrestricted and strict-admin flags.
 */
namespace Valnonex.Contracts.Common.Security
{
    public class AudienceInfoResult
    {
        public AudienceInfoFull[] Data { get; set; }

        public bool Unrestricted { get; set; }

        public bool StrictAdminControl { get; set; }
    }
}
