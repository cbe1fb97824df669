/*
 * Configures an Infragistics web menu with fixed images, an XP look and CSS classes, and binds it
 * to a menu file when one is set. The constructor first assigns MenuStyle, whose setter derives
 * the class names from the enum name and rebuilds Levels to a single level 0, so each instance
 * starts styled as MainMenu. FileUrl holds a single space as its "no file" marker, which OnLoad
 * checks before calling DataBind. LocalizedFileUrl swaps in a language-specific file name, and
 * OnPreRender resolves the client script names and image directory before the base control runs.
 */
using System;

namespace talnerex.SPS.WebUI.Components.Controls.Menues
{
    /// <summary>
    /// Summary description for BasicMenu.
    /// </summary>
    public class BasicMenu : Infragistics.WebUI.UltraWebNavigator.UltraWebMenu
    {
        public BasicMenu()
        {
            // Goes through the MenuStyle setter, so the CSS classes and the level-0 entry are set
            // up here too.
            this.MenuStyle = talnerex.SPS.WebUI.Components.Controls.Menues.MenuStyle.MainMenu;
            this.Height = System.Web.UI.WebControls.Unit.Pixel(25);
            this.Width = System.Web.UI.WebControls.Unit.Percentage(100);
            this.TopAligment = Infragistics.WebUI.UltraWebNavigator.TextAlignment.Left;
            // A single space marks "no menu file"; OnLoad skips DataBind for it as well as for an
            // empty string.
            this.FileUrl = " ";
            this.ScrollImageTop = "ig_menuSilverUp.gif";
            this.ScrollImageBottom = "ig_menuSilverDown.gif";
            this.ScrollImageTopDisabled = "ig_menuSilverUp_disabled.gif";
            this.XPSpacerImage = "ig_menuXPSpacer1.gif";
            this.ScrollImageBottomDisabled = "ig_menuSilverDown_disabled.gif";
            this.SubMenuImage = "ig_menuTri.gif";
            this.WebMenuStyle = Infragistics.WebUI.UltraWebNavigator.WebMenuStyle.WindowsXP;
            this.ExpandEffects.ShadowColor = System.Drawing.Color.Black;
            this.ExpandEffects.Type = Infragistics.WebUI.UltraWebNavigator.ExpandEffectType.None;
            this.FileFlags = Infragistics.WebUI.UltraWebNavigator.FileFlags.UseCssClasses;
            this.EnhancedRendering = false;
            this.TopItemSpacing = Infragistics.WebUI.UltraWebNavigator.TopItemSpacing.Small;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The resolved Infragistics script paths go through ScriptHelper.FormatScriptName and
            // are assigned before base.OnPreRender runs.
            JavaScriptFilename = talnerex.SPS.WebUI.Components.Logic.ScriptHelper.FormatScriptName(Infragistics.WebUI.Shared.Util.ClientScript.ResolveJavaScriptFileName("ig_webmenu.js", this));
            JavaScriptFileNameCommon = talnerex.SPS.WebUI.Components.Logic.ScriptHelper.FormatScriptName(Infragistics.WebUI.Shared.Util.ClientScript.ResolveJavaScriptFileName("ig_shared.js", this));
            ImageDirectory = Infragistics.WebUI.Shared.Util.ClientScript.ResolveImageDirectory(string.Empty, this);
            talnerex.SPS.WebUI.Components.Logic.ScriptHelper.RegisterScriptFile(this.Page,"/SPS/Controls/Shadow/Shadow.js", true);
            base.OnPreRender(e);
        }
        /// <summary>
        /// Definiert den Stil des Menüs und setzt die nötigen Formatierungen für die Ebenen
        /// </summary>
        public MenuStyle MenuStyle
        {
            get { return menuStyle; }
            set
            {
                menuStyle = value;

                // The enum name prefixes each class name, e.g. MenuStyle.SubMenu gives
                // SubMenuItemClass, SubMenuHoverClass and, for the level, SubMenuTopClass.
                string styleName = this.MenuStyle.ToString();
                //Trennlinien im Menü
                this.SeparatorClass = styleName + "SeparatorClass";
                //Menüeintrag
                this.DefaultItemClass = styleName + "ItemClass";
                //Menü nach Auswahl eines Menüeintrages
                this.TopSelectedClass = styleName + "TopSelected";
                //Menü, wenn es nicht benutzt werden kann
                this.DisabledClass = styleName + "DisabledClass";
                //Umrandeneds Menü
                this.DefaultIslandClass = styleName + "IslandClass";
                //aktueller Eintrag, wenn der User mit der Maus darüber fährt
                this.HoverClass = styleName + "HoverClass";

                //Splunk 2596: After Performance improvements (in FixedLayout!) it is neccessary to reset levels every call
                this.Levels.Clear();

                // Because Levels is cleared first, repeated assignments leave exactly one level,
                // index 0, with the style's top-level classes, instead of piling up levels.
                Infragistics.WebUI.UltraWebNavigator.Level lx = new Infragistics.WebUI.UltraWebNavigator.Level();
                //Eigenschaften der Level für die Rahmen je nach Stil setzen
                lx.LevelHoverClass = styleName + "TopHover";
                //Eigenschaften der ersten Ebene für jeden einzelnen Menüeintrag je nach Stil setzen
                lx.LevelClass = styleName + "TopClass";
                lx.Index = 0;
                lx.LevelCheckBoxes= Infragistics.WebUI.UltraWebNavigator.CheckBoxes.Manual;
                this.Levels.Add(lx);
            }
        }

        [Obsolete]
        public string LocalizedFileUrl
        {
            get
            {
                return localizedFileUrl;
            }
            set
            {
                //Langesuffix an Menü-FILEURL anhängen
                if (value.ToUpper().EndsWith(".IGPROJ"))
                {
                    // Inserts the two-letter UI language before the extension, e.g. "Main.igproj"
                    // under a German UI culture becomes "Main.de.IGPROJ"; the check ignores case
                    // but the rebuilt suffix is always upper case.
                    FileUrl = value.Substring(0, value.Length-".IGPROJ".Length);
                    FileUrl += "."+System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    FileUrl += ".IGPROJ";
                }
                else
                {
                    // A value not ending in .igproj in any casing is rejected with a localized
                    // message, and FileUrl and localizedFileUrl stay unchanged.
                    throw (new Exception(talnerex.SPS.WebUI.Resources.GRM.GetString("ErrorMessage10")));
                }
                // Stores the value as given, not the localized FileUrl built above.
                localizedFileUrl = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Binds only after base.OnLoad and only for a real file name, so the single-space
            // default from the constructor never triggers DataBind.
            if (this.FileUrl.Length > 0 && this.FileUrl != " ") this.DataBind();
        }

        private MenuStyle menuStyle;
        protected string localizedFileUrl;
    }
}
