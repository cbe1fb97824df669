/*
 * Treats null, or a Version equal to new Version() (0.0 with build and revision undefined), as
 * empty; 1.0 and 0.0.0 are not empty.
 */
using System;

namespace Valnonex.Common
{
    public static class VersionExtensions
    {
        private static readonly Version Empty = new Version();

        public static bool IsEmpty(this Version instance)
        {
            return instance == null || Empty.Equals(instance);
        }
    }
}
