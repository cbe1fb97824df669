/*
 * Supplies database principals, either fixed ones for named groups or one derived from a JWT.
 */
using System.Security.Principal;

namespace Valnonex.Contracts.Common.Data
{
    public interface IDbPrincipalFactory
    {
        IPrincipal GetBizLayerRole();

        IPrincipal GetEveryone();

        IPrincipal GetPrincipal(string jwtToken);

        IPrincipal GetAdministrators();
    }
}
