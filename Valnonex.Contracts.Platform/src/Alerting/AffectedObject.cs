/*
 * Names an object by display name and Guid, for listing in an alerting operation's affected
 * objects.
 */
using System;
using System.Xml.Serialization;

namespace Valnonex.Contracts.Platform.Alerting
{
    public class AffectedObject
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
    }
}
