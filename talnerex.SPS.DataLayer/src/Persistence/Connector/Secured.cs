/*
 * Three securing modes, Not, Where and Display, with Not as 0.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal enum Secured
  {
    Not,
    Where,
    Display,
  }
}
