/*
 * Builds the client-side type list for a grid's "new" popup menu. JavaScript variable names and
 * the startup-script key carry the ClientID, so several grid menus can coexist on one page. It
 * overrides RegisterScripts from NewPopupMenu and reuses its RenderTypesTable. Its types come from
 * AllowedTypes or, failing that, from the class types of ActiveClassID, not from
 * SecuredAllowedTypes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.BizLayer.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    /// <summary>
    /// Summary description for GridNewPopupMenu.
    /// </summary>
    public class GridNewPopupMenu : NewPopupMenu
    {
        // Methods

        protected override void RegisterScripts()
        {
            Items.Clear();

            StringBuilder builder = new StringBuilder();
            List<Guid> lstTypes = new List<Guid>();
            List<Guid> lstDisplayTypes = new List<Guid>();
            TypeMetaInfo[] infoArray = null;

            // AllowedTypes takes precedence over ActiveClassID; with neither set, infoArray stays
            // null and the main table is empty.
            if (AllowedTypes != null)
            {
                this.RenderTypesTable(infoArray = TypesHelper.GetMetaInfo(AllowedTypes), builder, lstTypes, true);
            }
            else
            {
                if (ActiveClassID != Guid.Empty)
                {
                    this.RenderTypesTable(infoArray = TypesHelper.GetClassTypes(ActiveClassID), builder, lstTypes,  true);
                }
            }

            Guid defaultTypeGUID = Guid.Empty;
            if (infoArray != null)
            {
                foreach (TypeMetaInfo info in infoArray)
                {
                    if (!info.DisableUINew)
                        lstDisplayTypes.Add(info.TypeID);
                }
                if (lstDisplayTypes.Count > 0)
                {
                    // DefaultTypeID is used only if it is a displayable type; otherwise the first
                    // type without DisableUINew in infoArray's order is used, not the sorted menu
                    // order.
                    if( lstDisplayTypes.Contains( DefaultTypeID))
                    {
                        defaultTypeGUID = DefaultTypeID;
                    }
                    else
                    {
                        defaultTypeGUID = lstDisplayTypes[0];
                    }
                }
            }


            if (DefaultTypes != null && DefaultTypes.Length > 0)
            {
                TypeMetaInfo[] infos = TypesHelper.GetMetaInfo(DefaultTypes);
                // Only the first resolved entry is checked; when it is null, DefaultTypes is
                // cleared and the menu info reports a default-type count of zero.
                if (infos[0] == null)
                {
                    DefaultTypes = null;
                }
                this.RenderTypesTable(infos, builder, lstTypes, false);
            }
            if (builder.Length == 0)
            {
                // A ClientID of "grid_menu1" gives g_typeList_Grid_gridmenu1; an empty table
                // becomes an empty string here rather than null as in the base class.
                builder.Append(string.Format("var g_typeList_Grid_{0} = '';",this.ClientID.Replace("_","")));
            }
            else
            {
                builder.Insert(0, string.Format("var g_typeList_Grid_{0} = {{", this.ClientID.Replace("_", "")));
                builder.Append("};");
            }

            builder.AppendLine();
            string strFormat = "var g_menuInfo_Grid_{0} = [{1}, '{2}', '{3}', {4}, {5} , {6}];";
            builder.AppendFormat(strFormat,
                this.ClientID.Replace("_", ""),
                lstDisplayTypes.Count,
                (defaultTypeGUID == Guid.Empty) ? "" : defaultTypeGUID.ToString(),
                (ActiveClassID == Guid.Empty) ? "" : ActiveClassID.ToString(),
                ShowModalDialog.ToString().ToLower(),
                (EnableNewObject).ToString().ToLower(),
                (DefaultTypes != null) ? DefaultTypes.Length : 0);

            builder.AppendLine();
            this.Page.ClientScript.RegisterStartupScript(base.GetType(), "MenuVariablesScript" + this.ClientID, builder.ToString(), true);
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Controls/Menues/GridNewPopupMenu.js", true);
        }
        private static readonly ResHelper _res = GRM.GetHelper(typeof(GridNewPopupMenu));
    } 
}
