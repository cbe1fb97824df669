/*
 * Loads the mobile application settings from the first row of the class named by ClassName:
 * availability flags, tokens, secrets and aliases for two social accounts, plus an address display
 * flag. Reload reads all columns once, and each Reload overwrites all ten properties from that one
 * row.
 */
using System.Data;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public sealed class MobileApplicationsConfigurationAttributes : BaseConfigurationAttributes
    {
        public const string ClassName = "SPSGlobalConfigurationClassMobileApplications";

        public MobileApplicationsConfigurationAttributes()
            : base(ClassName)
        {
        }

        public bool FacebookIsAvailable { get; private set; }

        public string FacebookAccessToken { get; private set; }

        public string FacebookAlias { get; private set; }

        public bool TwitterIsAvailable { get; private set; }

        public string TwitterAccessSecret { get; private set; }

        public string TwitterAccessToken { get; private set; }

        public string TwitterAlias { get; private set; }

        public string TwitterConsumerKey { get; private set; }

        public string TwitterConsumerSecret { get; private set; }

        public bool ShowAddressInContacts { get; private set; }

        public override void Reload()
        {
            var list = new FragmentRequestList
            {
                new FragmentRequestBase(ClassName, ColumnSelectOption.All, null)
            };
            list.Load();

            // At least one row is expected. With none, Rows[0] throws before any property changes,
            // and IsInitialized stays as it was.
            DataRow mobileApplicationsSettings = list.ListDataSet.Tables[ClassName].Rows[0];
            // Every flag defaults to false and every string to an empty string, so a value that
            // ConvertHelper cannot read turns a feature off instead of leaving null.
            FacebookIsAvailable = ConvertHelper.ParseBool(mobileApplicationsSettings["FacebookAvailable"], false);
            FacebookAccessToken = ConvertHelper.ParseString(mobileApplicationsSettings["FacebookAccessToken"], "");
            FacebookAlias = ConvertHelper.ParseString(mobileApplicationsSettings["FacebookAlias"], "");
            TwitterIsAvailable = ConvertHelper.ParseBool(mobileApplicationsSettings["TwitterAvailable"], false);
            TwitterAccessSecret = ConvertHelper.ParseString(mobileApplicationsSettings["TwitterAccessSecret"], "");
            TwitterAccessToken = ConvertHelper.ParseString(mobileApplicationsSettings["TwitterAccessToken"], "");
            TwitterAlias = ConvertHelper.ParseString(mobileApplicationsSettings["TwitterAlias"], "");
            TwitterConsumerKey = ConvertHelper.ParseString(mobileApplicationsSettings["TwitterConsumerKey"], "");
            TwitterConsumerSecret = ConvertHelper.ParseString(mobileApplicationsSettings["TwitterConsumerSecret"], "");
            ShowAddressInContacts = ConvertHelper.ParseBool(mobileApplicationsSettings["ShowAddressInContacts"], false);

            // Set only after all ten properties have been assigned.
            IsInitialized = true;
        }
    }
}
