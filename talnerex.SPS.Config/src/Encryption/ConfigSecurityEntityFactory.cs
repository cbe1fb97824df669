/*
 * Returns a new entity on every call: one for whole attribute values, one for connection-string
 * passwords.
 */
namespace talnerex.SPS.Config.Encryption
{
  public class ConfigSecurityEntityFactory : IConfigSecurityEntityFactory
  {
    public IConfigSecurityEntity GetAttributeEntity()
    {
      return new ConfigSecurityAttributeEntity();
    }

    public IConfigSecurityEntity GetConnectionStringEntity()
    {
      return new ConfigSecurityConnectionStringEntity();
    }
  }
}
