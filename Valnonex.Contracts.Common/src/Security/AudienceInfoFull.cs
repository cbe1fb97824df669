/*
 * An object descriptor for one audience entry, adding a parent id and the unrestricted and
 * strict-admin flags.
 */
using System;

namespace Valnonex.Contracts.Common.Security
{
    public class AudienceInfoFull : ObjectDescriptorWithFragment
    {
        public Guid Parent { get; set; }

        public bool Unrestricted { get; set; }

        public bool StrictAdminControl { get; set; }
    }
}
