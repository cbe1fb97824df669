 /*
  * Holds per-user portal state in three stores: the ASP.NET session (cart count and id, user name,
  * portfolio, selected services and generic Get/Set/Clear), the ASP.NET cache under keys suffixed
  * with the current user id (decider flag, booking id arrays, representatives), and the user
  * profile via UserProfileManager (photo, currency, order recipient and cost centers). Order
  * recipient and order cost center are linked: setting a recipient clears the categories cache and
  * resets the order cost center, and every read of the order cost center first reconciles it with
  * the recipient's employee cost center. Every member needs HttpContext.Current, and the
  * session-backed ones also need a session.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.XPath;
using System.Xml.Xsl;
using Valnonex.BizLogic.Common.UserProfile;
using talnerex.Portal.Client.Catalog;
using talnerex.SPS.Security;
using Valnonex.BizLogic.Common.Components;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.Components;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;

namespace talnerex.Portal.UI.Utility
{
    public static class SessionHelper
    {
        /// <summary>
        /// Profile keys: the user key records the recipient's employee cost center as last seen,
        /// the order key holds the cost center used for orders; RefreshUserChangedCostCenter
        /// compares the two.
        /// </summary>
        private const string _currentUserCostCenterCookieName = "CurrentUserCostCenterCookie";
        private const string _currentOrderCostCenterCookieName = "CurrentOrderCostCenterCookie";

        /// <summary>
        /// -1 when nothing is stored or the stored value is not an int, so callers can tell "not
        /// yet counted" from an empty cart.
        /// </summary>
        public static int ShoppingCartItemsCount
        {
            get
            {
                var items = HttpContext.Current.Session["ShoppingCartItemCount"];
                return (items is int) ? (int)items : -1;
            }
            set
            {
                HttpContext.Current.Session["ShoppingCartItemCount"] = value;
            }
        }

        /// <summary>
        /// Guid.Empty when no cart id has been stored in this session.
        /// </summary>
        public static Guid ShoppingCartId
        {
            get
            {
                var id = HttpContext.Current.Session["ShoppingCartId"];
                return (id is Guid) ? (Guid)id : Guid.Empty;
            }
            set
            {
                HttpContext.Current.Session["ShoppingCartId"] = value;
            }
        }

        /// <summary>
        /// Read from the security principal on each call, not from the session.
        /// </summary>
        public static Guid CurrentUserID
        {
            get
            {
                return SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            }
        }

        /// <summary>
        /// Served from the session once known; otherwise evaluates the user class's
        /// DisplayExpression metadata for the current user and stores the result through the
        /// setter. A non-string result is not stored, so the next call tries the lookup again.
        /// </summary>
        public static string CurrentUserName
        {
            get
            {
                var name = HttpContext.Current.Session["CurrentUserName"];
                if (name is string)
                    return (string)name;

                var userFragmentId = CurrentUserID;
                if (userFragmentId != Guid.Empty)
                {
                    var nameExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
                    var valueName = ClassReader.GetValue("SPSUserClassBase", userFragmentId, nameExpression);
                    if (valueName is string)
                    {
                        CurrentUserName = (string)valueName;
                        return (string)valueName;
                    }
                }
                return string.Empty;
            }
            set
            {
                HttpContext.Current.Session["CurrentUserName"] = value;
            }
        }

        public static string CurrentUserPhoto
        {
            get
            {
                // Uses the profile that UserProfileManager returns for Guid.Empty and falls back
                // to DefaultPhotoUrl when PhotoUrl is null or empty; the setter saves the profile
                // at once.
                UserProfile userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
                return !string.IsNullOrEmpty(userProfile.PhotoUrl) ? userProfile.PhotoUrl : userProfile.DefaultPhotoUrl;
            }
            set
            {
                UserProfile userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
                userProfile.PhotoUrl = value;
                userProfile.Save();
            }
        }

        public static Currency CurrentUserCurrency
        {
            get
            {
                UserProfile userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
                // An unknown or inactive currency code is logged as a warning and replaced by the
                // default currency for this read only; the profile keeps its stored code. The
                // setter stores just the code.
                Currency currency = CurrencyHelper.GetActiveCurrencyByCode(userProfile.Currency, true);
                if (currency == null)
                {
                    LogHelper.WriteLog("User " + userProfile.Username + " Currency " + userProfile.Currency + " is not active",
                        LogType.WARN);
                    currency = CurrencyHelper.DefaultCurrency;
                }
                return currency;
            }
            set
            {
                UserProfile userProfile = UserProfileManager.Instance.GetUserProfile(Guid.Empty);
                userProfile.Currency = value.CurrencyCode;
                userProfile.Save();
            }
        }

        /// <summary>
        /// Falls back to the current user when no recipient is stored or the stored value is
        /// Guid.Empty, so the getter never returns Guid.Empty for a logged-in user.
        /// </summary>
        public static Guid CurrentOrderRecipient
        {
            get
            {
                if (!UserProfileManager.Instance.ContainsKey("CurrentOrderRecipient"))
                {
                    return CurrentUserID;
                }

                Guid orderRecipient = UserProfileManager.Instance.GetProperty<Guid>("CurrentOrderRecipient");
                if (orderRecipient != Guid.Empty)
                {
                    return orderRecipient;
                }
                return CurrentUserID;
            }
            set
            {
                // clear the categories cache before changing the 
                // order recipient for the current user
                CategoriesCache.Instance.ClearUserCache(CurrentOrderRecipient);

                // The cache must be cleared before this write, because afterwards the getter
                // already returns the new recipient. Resetting the order cost center to Guid.Empty
                // makes the next read adopt the new recipient's employee cost center.
                UserProfileManager.Instance.SetProperty("CurrentOrderRecipient", value);

                // clear the order cost center when selecting another order recipient
                CurrentOrderCostCenter = Guid.Empty;
            }
        }

        /// <summary>
        /// Every read first runs the reconciliation, which can rewrite the stored value; the result
        /// is Guid.Empty if neither a stored value nor an employee cost center exists.
        /// </summary>
        public static Guid CurrentOrderCostCenter
        {
            get
            {
                RefreshUserChangedCostCenter();
                return UserProfileManager.Instance.GetProperty<Guid>(_currentOrderCostCenterCookieName);
            }
            set
            {
                UserProfileManager.Instance.SetProperty(_currentOrderCostCenterCookieName, value);
            }
        }

        /// <summary>
        /// Guid.Empty when no portfolio is set in this session.
        /// </summary>
        public static Guid CurrentPortfolio
        {
            get
            {
                var portfolio = HttpContext.Current.Session["CurrentPortfolio"];
                return (portfolio is Guid) ? (Guid)portfolio : Guid.Empty;
            }
            set
            {
                HttpContext.Current.Session["CurrentPortfolio"] = value;
                // clear the categories cache when the portfolio is changed
                CategoriesCache.Instance.ClearUserCache(CurrentOrderRecipient);
            }
        }

        /// <summary>
        /// The approval-task count is computed at most once per 5 minutes of inactivity per user
        /// (sliding expiration); a false result is cached too, so new tasks may show only after
        /// expiry.
        /// </summary>
        public static bool CurrentUserIsDecider
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey("CurrentUserIsDecider");
                object isDecider = HttpContext.Current.Cache.Get(cacheKey);
                if (isDecider == null)
                {
                    bool value = HomePageHelper.GetCurrentUserAprovalTasksCount() > 0;
                    HttpContext.Current.Cache.Add(cacheKey, value, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 5, 0),
                        System.Web.Caching.CacheItemPriority.Low, null);
                    return value;
                }
                return (bool)isDecider;
            }
        }

        /// <summary>
        /// Selected booking ids kept for one minute of sliding expiration at low priority, so the
        /// cache may drop them earlier and the getter then returns null. The setter removes first
        /// because Cache.Add does not replace an existing entry; assigning null only clears.
        /// </summary>
        public static Guid[] BookingsForUninstallation
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForUninstallation");
                object data = HttpContext.Current.Cache.Get(cacheKey);
                if (data is Guid[])
                    return (Guid[])data;
                return null;
            }
            set
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForUninstallation");
                HttpContext.Current.Cache.Remove(cacheKey);
                if (value != null)
                {
                    HttpContext.Current.Cache.Add(cacheKey, value, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 1, 0),
                        System.Web.Caching.CacheItemPriority.Low, null);
                }
            }
        }
        /// <summary>
        /// Same one-minute remove-then-add cache pattern as BookingsForUninstallation.
        /// </summary>
        public static Guid[] BookingsForRepair
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForRepair");
                object data = HttpContext.Current.Cache.Get(cacheKey);
                if (data is Guid[])
                    return (Guid[])data;
                return null;
            }
            set
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForRepair");
                HttpContext.Current.Cache.Remove(cacheKey);
                if (value != null)
                {
                    HttpContext.Current.Cache.Add(cacheKey, value, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 1, 0),
                        System.Web.Caching.CacheItemPriority.Low, null);
                }
            }
        }

        /// <summary>
        /// Same one-minute remove-then-add cache pattern as BookingsForUninstallation.
        /// </summary>
        internal static Guid[] BookingsForRebook
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForRebook");
                object data = HttpContext.Current.Cache.Get(cacheKey);
                if (data is Guid[])
                    return (Guid[])data;
                return null;
            }
            set
            {
                string cacheKey = GetCurrentUserCacheKey("BookingsForRebook");
                HttpContext.Current.Cache.Remove(cacheKey);
                if (value != null)
                {
                    HttpContext.Current.Cache.Add(cacheKey, value, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, 1, 0),
                        System.Web.Caching.CacheItemPriority.Low, null);
                }
            }
        }

        /// <summary>
        /// Kept in the session rather than the cache. When nothing is stored the getter returns a
        /// new list that is not saved, so changes to it are lost unless the list is assigned back.
        /// </summary>
        internal static List<SelectedServiceInfo> SelectedServices
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey("SelectedServices");
                object data = HttpContext.Current.Session[cacheKey];
                List<SelectedServiceInfo> values = data as List<SelectedServiceInfo>;
                return values ?? new List<SelectedServiceInfo>();
            }
            set
            {
                string cacheKey = GetCurrentUserCacheKey("SelectedServices");
                HttpContext.Current.Session.Remove(cacheKey);
                if (value != null)
                {
                    HttpContext.Current.Session.Add(cacheKey, value);
                }
            }
        }

        /// <summary>
        /// Cached with a 15-minute absolute expiration; ClearUserRepresentativesCache removes the
        /// entry earlier so the next read queries the representatives again.
        /// </summary>
        public static Guid[] CurrentUserRepresentatives
        {
            get
            {
                string cacheKey = GetCurrentUserCacheKey(_userRepresentativesCacheKey);

                object cachedData = HttpContext.Current.Cache.Get(cacheKey);
                Guid[] cachedRepresentatives = cachedData as Guid[];

                if (cachedRepresentatives != null)
                    return cachedRepresentatives;

                Guid userId = CurrentUserID;
                var representatives = ProxyPerson.GetUserRepresentatives(userId);

                Guid[] result = representatives.ToArray();
                HttpContext.Current.Cache.Add(cacheKey, result, null,
                    DateTime.Now.AddMinutes(15), System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.Low, null);
                return result;
            }
        }

        /// <summary>
        /// Builds the key for any user id, so a caller can invalidate another user's cached
        /// representatives, not only the current user's.
        /// </summary>
        public static void ClearUserRepresentativesCache(Guid userId)
        {
            string cacheKey = GetUserCacheKey(_userRepresentativesCacheKey, userId);
            HttpContext.Current.Cache.Remove(cacheKey);
        }

        /// <summary>
        /// Returns default(T) when the key is missing or holds another type, e.g. Get&lt;int&gt;
        /// then gives 0.
        /// </summary>
        internal static T Get<T>(string key)
        {
            var sessionData = HttpContext.Current.Session[key];
            return (sessionData is T) ? (T)sessionData : default(T);
        }

        internal static void Set(string key, object data)
        {
            HttpContext.Current.Session[key] = data;
        }

        internal static void Clear(string key)
        {
            HttpContext.Current.Session.Remove(key);
        }

        /// <summary>
        /// All cache and session keys for per-user data go through here so entries of different
        /// users do not collide.
        /// </summary>
        private static string GetCurrentUserCacheKey(string cacheKey)
        {
            return GetUserCacheKey(cacheKey, CurrentUserID);
        }

        /// <summary>
        /// Produces "{key}_{userId}", the format that both the current-user lookups and
        /// ClearUserRepresentativesCache rely on.
        /// </summary>
        private static string GetUserCacheKey(string cacheKey, Guid userId)
        {
            return string.Format("{0}_{1}", cacheKey, userId);
        }

        private const string _userRepresentativesCacheKey = "CurrentUserRepresentatives";


        /// <summary>
        /// Removes the three profile keys so the recipient falls back to the current user and the
        /// cost centers are rebuilt on the next read. The portfolio is cleared through the session
        /// directly, bypassing the CurrentPortfolio setter, so the categories cache is not cleared
        /// here.
        /// </summary>
        public static void ClearAllOrderRecipientInfo()
        {
            if (UserProfileManager.Instance.ContainsKey("CurrentOrderRecipient"))
            {
                UserProfileManager.Instance.Remove("CurrentOrderRecipient");
            }
            if (UserProfileManager.Instance.ContainsKey(_currentOrderCostCenterCookieName))
            {
                UserProfileManager.Instance.Remove(_currentOrderCostCenterCookieName);
            }

            if (UserProfileManager.Instance.ContainsKey(_currentUserCostCenterCookieName))
            {
                UserProfileManager.Instance.Remove(_currentUserCostCenterCookieName);
            }

            HttpContext.Current.Session["CurrentPortfolio"] = null;
        }

        /// <summary>
        /// Reconciles the stored order cost center with the recipient's current employee cost
        /// center. A user's manual choice is kept until the employee's cost center changes.
        /// Example: last seen A, employee A, order B keeps B; if the employee moves to C, then last
        /// seen A, employee C, order B sets order to C.
        /// </summary>
        private static void RefreshUserChangedCostCenter()
        {
            Guid currentOrderCostCenter = UserProfileManager.Instance.ContainsKey(_currentOrderCostCenterCookieName)
                                              ? UserProfileManager.Instance.GetProperty<Guid>(_currentOrderCostCenterCookieName)
                                              : Guid.Empty;

            Guid currentUserCostCenter = UserProfileManager.Instance.ContainsKey(_currentUserCostCenterCookieName)
                                             ? UserProfileManager.Instance.GetProperty<Guid>(_currentUserCostCenterCookieName)
                                             : Guid.Empty;

            // Guid.Empty when the recipient has no cost center or the value cannot be parsed.
            Guid currentEmployeeCostCenter = talnerex.SPS.Utility.ConvertHelper.ParseGuid(ClassReader.GetValue("SPSUserClassBase",
                                                                                              CurrentOrderRecipient,
                                                                                              "T(SPSCommonClassBase).CostCenter"), Guid.Empty);

            // The last-seen value is overwritten before the checks below, which still use the
            // earlier value read into currentUserCostCenter, so a change is acted on only once.
            UserProfileManager.Instance.SetProperty(_currentUserCostCenterCookieName, currentEmployeeCostCenter);

            // With no order cost center stored yet, adopt the employee's, unless that is empty
            // too.
            if (currentOrderCostCenter == Guid.Empty)
            {
                // No cookies, just set the order cost center to the employee cost center...
                if (currentEmployeeCostCenter != Guid.Empty)
                {
                    UserProfileManager.Instance.SetProperty(_currentOrderCostCenterCookieName, currentEmployeeCostCenter);
                }
            }
            else
            {
                // No last-seen value means a first visit, so an existing order cost center is
                // replaced by the employee's, even when that is Guid.Empty.
                if (currentUserCostCenter == Guid.Empty)
                {
                    if (currentEmployeeCostCenter != currentOrderCostCenter)
                    {
                        // Current user cost center is empty, so this must be the first time
                        // we are here, change the order cost center to the employee cost center.
                        UserProfileManager.Instance.SetProperty(_currentOrderCostCenterCookieName, currentEmployeeCostCenter);
                    }
                }
                else
                {
                    //  If the employees cost center has change change change the order cost center
                    //  and the user cost center so we don't loop
                    //  else nothing has changed, do nothing
                    if (currentEmployeeCostCenter != currentUserCostCenter &&
                        currentOrderCostCenter != currentEmployeeCostCenter)
                    {
                        // Reached only when the employee's cost center changed since the last read
                        // and the order still points elsewhere.
                        UserProfileManager.Instance.SetProperty(_currentOrderCostCenterCookieName, currentEmployeeCostCenter);
                    }
                }
            }
        }
    }
}
