/*
 * A delegate type for handlers that receive a source and SPSSecurityReReadEventArgs.
 */
namespace talnerex.SPS.DataLayer
{
    public delegate void SPSSecurityReReadEventHandler(object source, SPSSecurityReReadEventArgs reReadArgs);
}
