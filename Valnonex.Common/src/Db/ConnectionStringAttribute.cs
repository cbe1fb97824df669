/*
 * Names the parts of a database connection string, such as server and login.
 */
namespace Valnonex.Common.Db
{
    public enum ConnectionStringAttribute
    {
        Server,
        Database,
        IntegratedSecurity,
        Login,
        Password,
        TrustServerCertificate
    }
}
