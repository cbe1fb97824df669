/*
 * Supplies separate security entities for connection strings and for attributes.
 */
namespace talnerex.SPS.Config.Encryption
{
    public interface IConfigSecurityEntityFactory
    {
        IConfigSecurityEntity GetConnectionStringEntity();

        IConfigSecurityEntity GetAttributeEntity();
    }
}
