using System;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using Valnonex.Contracts.Platform.Globalization;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Security;
using talnerex.SPS.DataLayer.DataReader;

namespace Valnonex.BizLogic.Common.UserProfile
{
    /// <summary>
    /// The user's settings of the web UI (grid page size, currency) and the properties the pages keep per user
    /// (key to value; typed values are kept as JSON). Guid.Empty stands for the current user.
    /// Stand-in for the platform's user profile store, which no part holds: the profiles live in the process
    /// for its lifetime, and saving only marks them as written.
    /// </summary>
    public class UserProfileManager
    {
        public const string UserPhotoHandlerUrl = "/SPS/Forms/Global/UserPhoto.ashx";

        private const string ImagesFolder = "Users/";

        private readonly ConcurrentDictionary<Guid, UserProfile> _profiles = new ConcurrentDictionary<Guid, UserProfile>();

        public static UserProfileManager Instance { get; } = new UserProfileManager();

        /// <summary>Folder (below the images root) of the current user's uploaded images.</summary>
        public string UserImageFolder => GetUserImageFolder(CurrentUserId);

        public static string GetUserImageFolder(Guid userId)
        {
            return ImagesFolder + userId.ToString("N") + "/";
        }

        public UserProfile GetUserProfile()
        {
            return GetUserProfile(Guid.Empty);
        }

        public UserProfile GetUserProfile(Guid userId)
        {
            Guid id = Resolve(userId);
            return _profiles.GetOrAdd(id, key => new UserProfile(key) { Username = key == CurrentUserId ? SpsPrincipal.Current?.Identity?.Name : null });
        }

        public UserProfile LoadUserProfile(Guid userId)
        {
            return GetUserProfile(userId);
        }

        /// <summary>Marks the user's profile as written.</summary>
        public void SaveDirtyData(Guid userId)
        {
            UserProfile profile;
            if (_profiles.TryGetValue(Resolve(userId), out profile))
                profile.IsDirty = false;
        }

        public bool ContainsKey(string key)
        {
            return ContainsKey(Guid.Empty, key);
        }

        public bool ContainsKey(Guid userId, string key)
        {
            return GetUserProfile(userId).Properties.ContainsKey(key);
        }

        public string GetProperty(string key)
        {
            return GetProperty(Guid.Empty, key);
        }

        public string GetProperty(Guid userId, string key)
        {
            string value;
            return GetUserProfile(userId).Properties.TryGetValue(key, out value) ? value : null;
        }

        public T GetProperty<T>(string key)
        {
            string value = GetProperty(Guid.Empty, key);
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(string))
                return (T)(object)value;
            return JsonConvert.DeserializeObject<T>(value);
        }

        public string SetProperty(string key, string value)
        {
            return SetProperty(Guid.Empty, key, value);
        }

        public string SetProperty(Guid userId, string key, string value)
        {
            UserProfile profile = GetUserProfile(userId);
            profile.Properties[key] = value;
            profile.IsDirty = true;
            return value;
        }

        public T SetProperty<T>(string key, T value)
        {
            SetProperty(Guid.Empty, key, JsonConvert.SerializeObject(value));
            return value;
        }

        public void Remove(string key)
        {
            string value;
            UserProfile profile = GetUserProfile(Guid.Empty);
            if (profile.Properties.TryRemove(key, out value))
                profile.IsDirty = true;
        }

        public void RemoveAll(Guid userId)
        {
            UserProfile profile;
            _profiles.TryRemove(Resolve(userId), out profile);
        }

        private static Guid CurrentUserId
        {
            get
            {
                SpsPrincipal principal = SpsPrincipal.Current;
                return principal != null && principal.Identity != null ? principal.Identity.UserFragmentID : Guid.Empty;
            }
        }

        private static Guid Resolve(Guid userId)
        {
            return userId == Guid.Empty ? CurrentUserId : userId;
        }
    }

    /// <summary>
    /// Settings and properties of one user.
    /// </summary>
    public class UserProfile
    {
        public const int DefaultGridPageSize = 20;

        public const string DefaultPhoto = "/SPS/Images/Users/DefaultPhoto.png";

        public UserProfile(Guid userID)
        {
            UserID = userID;
        }

        public Guid UserID { get; private set; }

        /// <summary>Login name of the user; null when the profile was loaded for another user.</summary>
        public string Username { get; set; }

        public int GridPageSize { get; set; } = DefaultGridPageSize;

        /// <summary>Start and end of the user's working day, as TimeSpan text (the calendar parses them).</summary>
        public string WorkingDayStart { get; set; } = "08:00:00";

        public string WorkingDayEnd { get; set; } = "17:00:00";

        /// <summary>Url of the user's uploaded photo; null when the user has none.</summary>
        public string PhotoUrl { get; set; }

        /// <summary>Photo shown for users without one.</summary>
        public string DefaultPhotoUrl { get; set; } = DefaultPhoto;

        /// <summary>Language of the portal pages; Guid.Empty for the default portal language.</summary>
        public Guid PortalLanguageID { get; set; }

        /// <summary>The supported portal language with PortalLanguageID; null when there is none.</summary>
        public LanguageInfo PortalLanguage => GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration
            .PortalSupportLanguages.FirstOrDefault(language => language.ID == PortalLanguageID);

        /// <summary>Language of the mails sent to the user; Guid.Empty for the default mail language.</summary>
        public Guid MailLanguageID { get; set; }

        /// <summary>The supported mail language with MailLanguageID; null when there is none.</summary>
        public LanguageInfo MailLanguage => GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration
            .MailSupportedLanguages.FirstOrDefault(language => language.ID == MailLanguageID);

        /// <summary>Language of the console pages; Guid.Empty for the default console language.</summary>
        public Guid LanguageID { get; set; }

        /// <summary>The supported console language with LanguageID; null when there is none.</summary>
        public LanguageInfo ConsoleLanguage => GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration
            .ConsoleSupportLanguages.FirstOrDefault(language => language.ID == LanguageID);

        /// <summary>Mail signature put under the user's mails; null for none.</summary>
        public Guid? SignatureID { get; set; }

        /// <summary>Position and mail address of the user, read from the user's record.</summary>
        public string Position => ReadUserValue("Position");

        public string MailAddress => ReadUserValue("MailAddress");

        private string ReadUserValue(string attributeName)
        {
            return Convert.ToString(ClassReader.GetValue("SPSUserClassBase", UserID, attributeName));
        }

        /// <summary>Code of the user's currency; null for the system currency.</summary>
        public string Currency { get; set; }

        public bool IsDirty { get; set; }

        public ConcurrentDictionary<string, string> Properties { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Writes the changed settings (see <see cref="UserProfileManager.SaveDirtyData"/>).</summary>
        public void Save()
        {
            UserProfileManager.Instance.SaveDirtyData(UserID);
        }
    }
}
