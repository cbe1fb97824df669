using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.Licensing;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Utility.HelpConfiguration;
using talnerex.SPS.WebUI.Components.Forms;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu
{
    public class Help : BaseWebForm
    {
        #region Private Constants

        private const string IconsFolder = "/SPS/Images/Icons/64x64/";

        #endregion Private Constants

        #region Protected Controls

        protected System.Web.UI.HtmlControls.HtmlGenericControl contentItemsList;

        #endregion Protected Controls
        
        #region Page Handlers

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Sets the order in which the items appear; each id needs an entry in IconsFilenames,
            // or the lookup below throws KeyNotFoundException.
            string[] linksIds = { "OnlineHelp", "Forum", "SupportPortal", "ProductFeedback", "MobileApps" };
            Dictionary<string, string> IconsFilenames = new Dictionary<string, string>
            {
                {"OnlineHelp", "unknown.png"},
                {"Forum", "messages.png"},
                {"SupportPortal", "help_earth.png"},
                {"ProductFeedback", "lightbulb_on.png"},
                {"MobileApps", "earth2.png"},
            };

            var items = new ContentItemsList();

            foreach(var id in linksIds)
            {
                // Resource keys follow the pattern "Link<id>.Url", ".Title" and ".Description",
                // for example "LinkForum.Url".
                string prefix = "Link" + id + ".";
                string url = GetPageString(prefix + "Url");
                string icon = IconsFolder + IconsFilenames[id];
                string title = GetPageString(prefix + "Title");
                string description = GetPageString(prefix + "Description");

                // When an entry has no URL configured, it becomes a button that calls the client
                // OpenHelp function with two help URLs: the first from GetHelpUrl() without
                // arguments, the second for "EN".
                if (string.IsNullOrWhiteSpace(url))
                {
                    string action = string.Format("OpenHelp('{0}', '{1}');",
                        HelpConfigurationUrlHelper.GetHelpUrl(),
                        HelpConfigurationUrlHelper.GetHelpUrl("EN"));

                    items.AddButton(id, action, icon, title, description);
                }
                else
                {
                    if(!url.Contains("://"))
                    {
                        url = "http://" + url;
                    }

                    items.AddLink(id, url, icon, title, description);
                }
            } 

            contentItemsList.InnerHtml = items.Render();
        }

        #endregion Page Handlers

        #region Protected Properties

        protected static string LicensedFor
        {
            get
            {
                // Takes the first certificate whose Product equals the fixed product name and
                // shows "..." when there is no such certificate or its customer name is blank.
                Certificate cert = Provider.Instance.Cast<Certificate>().FirstOrDefault(c => c.Product == "m42ServiceManagementPlatform");
                return (cert != null && !string.IsNullOrWhiteSpace(cert.CustomerName))
                    ? cert.CustomerName 
                    : "...";
            }
        }

        protected static string LicenseContains
        {
            get
            {
                // Lists every certificate's product, sorted by name, with a leading "m42" removed
                // when present; the anonymous pair keeps the certificate, but only the trimmed
                // name is used and joined with ", ".
                var products = Provider.Instance.Cast<Certificate>()
                        .Select(cert => new
                        {
                            cert,
                            product = (cert.Product.StartsWith("m42") ? cert.Product.Substring("m42".Length) : cert.Product)
                        })
                        .OrderBy(a => a.product)
                        .Select(a => a.product);

                return string.Join(", ", products);
            }
        }

        protected string CopyrightVersion
        {
            get
            {
                System.Version currentVersion = null;
                // An empty setting skips parsing. A value that System.Version rejects is traced as
                // an error. In both cases currentVersion stays null, and the assembly's version is
                // used.
                string sVersion = GlobalConfigurationProvider.Instance.SystemSettings.GetString("talnerex.SPS.Console-productVersion", "");
                if(!string.IsNullOrEmpty(sVersion))
                {
                    try
                    {
                        currentVersion = new System.Version(sVersion);
                    }
                    catch(System.Exception Ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Can't parse version from SPS.config file: " + Ex, "ERROR");
                    }
                }                

                if(currentVersion == null)
                {
                    currentVersion = GetType().Assembly.GetName().Version;
                }
                
                // Version.ToString prints only the components that were given, so a setting of
                // "8.2" is shown as "8.2".
                return currentVersion.ToString();
            }
        }

        protected string CopyrightText
        {
            get
            {
                return string.Format(GetPageString("CopyrightInfo.Text"), System.DateTime.Today.Year);
            }
        }

        protected string CopyrightMore
        {
            get
            {
                return string.Format(GetPageString("CopyrightInfo.More"), 
                    "http://www.vendor-" + (Culture.ToLower().Contains("german") ? "de" : "com") + ".example");
            }
        }

        #endregion Protected Properties
    };
}
