/*
 * It has no access modifier, so the enum is internal to its assembly.
 */
namespace talnerex.SPS.DataLayer.Persistence
{
    enum RequestType
    {
        Internal,
        External,
        ExternalSimple
    }
}
