/*
 * Declares an empty internal class with no members or behaviour of its own.
 */
using System.Runtime.CompilerServices;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.DataReader
{
    internal class NamespaceDoc
    {
    }
}
