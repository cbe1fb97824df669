/*
 * Renders the portal header: the signed-in user's name and photo, a logout link, a language picker
 * and a shopping-cart counter. OnLoad fills the user name, rebuilds the language menu and sets up
 * the cart cell, and OnPreRender then wires the logout and photo clicks. Supported languages are
 * cached in a dictionary keyed by an encoded ID_language_culture string. The current language is
 * cached from the user profile or the global default. The menu and the link text both match
 * entries against that encoded key. Picking a menu item saves the language to the profile, writes
 * language and culture cookies, invalidates the user's alerts and reloads the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Contracts.Platform.Globalization;
using Microsoft.JScript;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Alerting.BizLogic;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.BizLayer.Client.Security;

namespace talnerex.Portal.UI.UserControls {
    public class HeaderNavigation : BaseUserControl {
        /// <summary>
        /// Each cookie has an Ajax twin, and the click handler writes both names with the same
        /// value.
        /// </summary>
        private const string PortalLanguageCookieName = "explicitPortalLanguage";
        private const string PortalAjaxLanguageCookieName = "explicitPortalAjaxLanguage";
        private const string PortalCultureCookieName = "explicitPortalCulture";
        private const string PortalAjaxCultureCookieName = "explicitPortalAjaxCulture";

        protected DropDownMenu dropDownMenu1;
        protected HtmlTable mainTable;
        protected HtmlTableCell shoppingCartPlaceHolder;
        protected HtmlAnchor ShoppingCartImgContainer;
        protected Image imgShoppingCart;
        protected HtmlTableCell Td1;
        protected HtmlGenericControl CartItemsContainer;
        protected HtmlAnchor CartItemsLink;
        protected Image Image1;
        protected HtmlTableCell languagePlaceHolder;
        protected Image imgLanguage;
        protected HtmlAnchor languageLink;
        protected HtmlTableCell LogoutUserImageCell;
        protected Image imgUser;
        protected HtmlAnchor UserNameContainer;
        protected HtmlAnchor LogoutUserAnchor;

        public override HtmlTable MainTableControl {
            get { return mainTable; }
        }

        public int ShoppingCartItemsCount {
            get { return ShoppingCartHelper.ShoppingCartItemsCount; }
        }

        public string CartItemsContainerClientID {
            get { return CartItemsContainer.ClientID; }
        }

        /// <summary>
        /// The key is the EncodeLanguage string and the value is the display name; the dictionary
        /// is filled lazily through LanguageItems.
        /// </summary>
        private Dictionary<string, string> _languageItems = new Dictionary<string, string>();

        private Dictionary<string, string> LanguageItems {
            get {
                // The dictionary is populated on the first read while it is empty. Dictionary.Add
                // throws if two languages encode to the same key.
                if(_languageItems.Count == 0) {
                    PopulateLanguageItems();
                }
                return _languageItems;
            }
        }

        /// <summary>
        /// Null means the language is not yet resolved. The click handler resets this field to null
        /// after saving a new language.
        /// </summary>
        private Valnonex.Contracts.Platform.Globalization.LanguageInfo _currentLanguage = null;

        private static string GetCurrentUserName() {
            return SessionHelper.CurrentUserName;
        }

        private LanguageInfo CurrentLanguage {
            get {
                // The language is resolved once per control instance. A profile with a non-empty
                // PortalLanguageID uses its own language, and any other profile uses the global
                // default portal language.
                if(_currentLanguage == null) {
                    var userProfile = UserProfileManager.Instance
                                                        .GetUserProfile(SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID);

                    _currentLanguage = userProfile.PortalLanguageID != Guid.Empty
                                           ? userProfile.PortalLanguage
                                           : GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.DefaultPortalLanguage;
                }
                return _currentLanguage;
            }
        }

        public string UserPersonalDataUrl {
            get { return Page.ResolveUrl("~/Portal/Pages/Homepage/PersonalData.aspx"); }
        }

        protected override void OnInit(EventArgs e) {
            dropDownMenu1.ItemClick += DropDownMenu1ItemClick;
            base.OnInit(e);
        }

        private void DropDownMenu1ItemClick(object sender, DropDownMenuEventArgs e) {
            var userFragmentID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            // The clicked item's text is its display name, so matching is by name,
            // case-insensitive under the invariant culture. If nothing matches, the profile and
            // cookies are left untouched.
            var language = GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.PortalSupportLanguages
                                                      .FirstOrDefault(l => string.Compare(l.Name, e.Item.Text, true, CultureInfo.InvariantCulture) == 0);
            if(language != null) {
                var userProfile = UserProfileManager.Instance.GetUserProfile(userFragmentID);
                userProfile.PortalLanguageID = language.ID;
                userProfile.Save();
                _currentLanguage = null; // Dirty the current language storage

                var langName = language.Language.Name;
                // The cookies expire one year from now, so the choice outlives the browser
                // session.
                var cookieLanguageExp = DateTime.Now.AddYears(1);
                AddCookieToResponse(Response, PortalAjaxLanguageCookieName, langName, cookieLanguageExp);
                AddCookieToResponse(Response, PortalLanguageCookieName, langName, cookieLanguageExp);

                var cultureName = language.Culture.Name;
                var cookieCultureExp = DateTime.Now.AddYears(1);
                AddCookieToResponse(Response, PortalAjaxCultureCookieName, cultureName, cookieCultureExp);
                AddCookieToResponse(Response, PortalCultureCookieName, cultureName, cookieCultureExp);

                Alert.InvalidateUser(userFragmentID);
            }

            // The redirect runs whether or not a language matched. Response.Redirect with a single
            // argument ends the current request, so the page is rebuilt with the new profile and
            // cookies.
            Response.Redirect(Page.Request.Url.ToString());
        }

        private static void AddCookieToResponse(HttpResponse response, string cookieName, string cookieValue, DateTime expireDate, string path = "/") {
            // The method does nothing for a null response or for an empty name or value.
            if(response == null || string.IsNullOrEmpty(cookieName) || string.IsNullOrEmpty(cookieValue)) return;

            // Add P3P headers to allow out of domain cookies (icw. IFrames on other domains)
            response.AddHeader("P3P", "CP=\"NID DSP CAO COR\"");

            // The path defaults to "/", so the cookie is sent for every page of the site.
            response.Cookies.Add(new HttpCookie(cookieName, cookieValue) { Expires = expireDate, Path = path });
        }

        protected override void OnLoad(EventArgs e) {
            // The name is filled only while the anchor is empty, and the title attribute repeats
            // it as a tooltip.
            if(UserNameContainer.InnerText.Length == 0) {
                var userName = GetCurrentUserName();
                UserNameContainer.InnerText = userName;
                UserNameContainer.Attributes["title"] = userName;

                UserNameContainer.HRef = UserPersonalDataUrl;
            }

            InitLanguageDropDownMenu();
            InitShoppingCartCell();
            base.OnLoad(e);
        }

        /// <summary>
        /// Logout and photo wiring happen here, after load-time event handling has finished.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            InitUserLogoutClick();
            base.OnPreRender(e);
        }

        private string EncodeLanguage(LanguageInfo language) {
            // Example: a language with Language.Name "en" and Culture.Name "en-US" encodes as
            // "<ID>_en_en-US". Entries that differ only in ID or culture therefore get distinct
            // keys.
            return string.Format("{0}_{1}_{2}", language.ID, language.Language.Name, language.Culture.Name);
        }

        private void PopulateLanguageItems() {
            foreach(var language in GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.PortalSupportLanguages) {
                _languageItems.Add(EncodeLanguage(language), language.Name);
            }
        }

        private void InitLanguageDropDownMenu() {
            var isMultiLanguage = GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.AllowLanguageSelection;
            languagePlaceHolder.Visible = isMultiLanguage;
            // When language selection is off, the placeholder is hidden and the menu is not built.
            if(!isMultiLanguage) return;

            dropDownMenu1.EnableViewState = false; // No viewstate necessary - first stops the double updates
            // Items are cleared and rebound on every load, so the menu reflects only the current
            // configuration and profile.
            dropDownMenu1.Items.Clear();
            FillLanguageDropDownMenu();
            InitLanguageNameLink(CurrentLanguage);
        }

        private void InitLanguageNameLink(LanguageInfo language) {
            var encodedLanguage = EncodeLanguage(language);
            // If the current language is not among the supported ones, the link keeps its markup
            // text.
            if(LanguageItems.ContainsKey(encodedLanguage)) {
                languageLink.InnerText = LanguageItems[encodedLanguage];
            }
        }

        private void FillLanguageDropDownMenu() {
            var items = new List<DropDownMenuItem>();
            var currentLanguageName = EncodeLanguage(CurrentLanguage);
            foreach(var lang in LanguageItems) {
                var item = new DropDownMenuItem(lang.Value, lang.Key);
                // The ordinal, case-insensitive comparison against the encoded current language
                // marks that language as selected.
                if(string.Compare(item.ItemValue, currentLanguageName, StringComparison.OrdinalIgnoreCase) == 0) {
                    item.Selected = true;
                }
                items.Add(item);
            }

            dropDownMenu1.DataSource = items;
            dropDownMenu1.DataBind();
        }

        private void InitUserLogoutClick() {
            // The user name is escaped on the server and unescaped in the browser, so quotes or
            // other special characters in the name cannot end the JavaScript string literal early.
            var logoutClickScript = string.Format("LogoutUser(unescape('{0}')); return false;", GlobalObject.escape(GetCurrentUserName()));
            var changeFocusAppClickScript = string.Format("window.location = '{0}';", UserPersonalDataUrl);

            LogoutUserImageCell.Attributes["onclick"] = changeFocusAppClickScript;

            var isDefaultUserImage = true;
            if(!string.IsNullOrEmpty(SessionHelper.CurrentUserPhoto)) {
                imgUser.ImageUrl = UserProfileManager.UserPhotoHandlerUrl;
                isDefaultUserImage = false;
            }
            // The attribute renders as lower-case "true" or "false" for client script. The photo
            // handler URL is used only when the session holds a photo.
            imgUser.Attributes["isDefaultImage"] = isDefaultUserImage.ToString().ToLower();
            LogoutUserAnchor.Attributes["onclick"] = logoutClickScript;
        }

        private void InitShoppingCartCell() {
            // The cell shows only when the catalog tab is allowed and the certificate check
            // passes; the count is filled in either way.
            var displayShoppingCart = SecurityManager.Instance.IsTabAllowed(Constants.TabulatorId_Catalog) && CertificateValidator.IsSvcCertificateValid(); 

            shoppingCartPlaceHolder.Visible = displayShoppingCart;

            CartItemsContainer.InnerText = ShoppingCartItemsCount.ToString();
            
            // The badge class depends on the digit count: 150 gives the three-digit class, 42 the
            // two-digit class and 5 the one-digit class. A count of 0 is overridden below.
            var shoppingCartItemsCountCss = ShoppingCartItemsCount > 99 
                                                ? "shoppingCartItemsCountThreeDigit" 
                                                : ShoppingCartItemsCount > 9 ? "shoppingCartItemsCountTwoDigit" : "shoppingCartItemsCountOneDigit";

            // An empty cart clears both hrefs, while the badge onclick set below still points to
            // checkout.
            if(ShoppingCartItemsCount == 0) {
                shoppingCartItemsCountCss = "shoppingCartItemsZeroCount";
                CartItemsLink.HRef = string.Empty;
                ShoppingCartImgContainer.HRef = string.Empty;
            } else {
                CartItemsLink.HRef = Page.ResolveUrl("~/Portal/Pages/Catalog/Checkout.aspx");
            }

            ShoppingCartImgContainer.Attributes["class"] = ShoppingCartItemsCount == 0 ? "shoppingCartItemsCountInActiveLink" : "shoppingCartItemsCountActiveLink";
            CartItemsContainer.Attributes["class"] = shoppingCartItemsCountCss;
            CartItemsContainer.Attributes["onclick"] = string.Format("window.location = '{0}';", Page.ResolveUrl("~/Portal/Pages/Catalog/Checkout.aspx"));
        }
    }
}
