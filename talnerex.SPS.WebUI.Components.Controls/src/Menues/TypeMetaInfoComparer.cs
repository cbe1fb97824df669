/*
 * Orders type metadata by display name with a culture-sensitive comparison, for sorting the "new"
 * menu in RenderTypesTable.
 */
using talnerex.SPS.BizLayer.Utility;
using System.Collections.Generic;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    public class TypeMetaInfoComparer : IComparer<TypeMetaInfo>
    {
        public int Compare(TypeMetaInfo x, TypeMetaInfo y)
        {
            return string.Compare(x.TypeDisplayName, y.TypeDisplayName);
        }
    }
}
