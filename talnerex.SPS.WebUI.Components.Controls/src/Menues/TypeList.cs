/*
 * A TypeMetaInfo list, filled at construction from any sequence.
 */
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    public class TypeList : List<TypeMetaInfo>
    {
        public TypeList(IEnumerable<TypeMetaInfo> list)
        {
            // Items are added in enumeration order; a null sequence makes AddRange throw
            // ArgumentNullException.
            this.AddRange(list);
        }        
    }
}
