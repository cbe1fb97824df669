/*
 * Lists the kinds of connection a ConnectionConfig can describe. None is the default value.
 */
namespace Valnonex.Common.Configuration
{
    public enum ConnectionType
    {
        None,
        DirectDb,
        RestApi,
        Custom
    }
}
