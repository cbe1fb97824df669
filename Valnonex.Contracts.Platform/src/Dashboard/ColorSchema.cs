/*
 * Named color schema whose six color slots serialize under role names: Color1 as active, Color2 as
 * success, Color3 as info, Color4 as warning, Color5 as danger and Color6 as additional. Renaming
 * a property leaves these serialized names unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Dashboard
{
    [System.Serializable]
    [DataContract]
    public class ColorSchema
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "active")]
        public string Color1 { get; set; }

        [DataMember(Name = "success")]
        public string Color2 { get; set; }

        [DataMember(Name = "info")]
        public string Color3 { get; set; }

        [DataMember(Name = "warning")]
        public string Color4 { get; set; }

        [DataMember(Name = "danger")]
        public string Color5 { get; set; }

        [DataMember(Name = "additional")]
        public string Color6 { get; set; }
    }
}
