/*
 * Loads the push notification settings from the first row of the settings class into read-only
 * properties. Reload fetches all columns, parses each with a default, and sets IsInitialized after
 * the last assignment.
 */
using System.Data;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public sealed class PushNotificationsAttributes : BaseConfigurationAttributes
    {
        public const string DwpPushNotificationsSettingsClass = "DWPPushNotificationsSettingsClass";

        public PushNotificationsAttributes()
            : base(DwpPushNotificationsSettingsClass)
        {
        }

        public string MessagingAppConfig { get; private set; }

        public string PushRegistrationToken { get; private set; }

        public bool PushNotificationsEnabled { get; private set; }
        public string PushServerToken { get; private set; }

        public string PushServerUrl { get; private set; }

        public int PushNotificationBuild { get; private set; }

        public override void Reload()
        {
            var list = new FragmentRequestList
            {
                new FragmentRequestBase(ClassName, ColumnSelectOption.All, null)
            };
            list.Load();

            // At least one row is expected. With none, Rows[0] throws and no property is changed.
            DataRow pushNotificationsSettings = list.ListDataSet.Tables[ClassName].Rows[0];
            // PushNotificationsEnabled defaults to false, and the string settings default to an
            // empty string.
            PushNotificationsEnabled = ConvertHelper.ParseBool(pushNotificationsSettings["PushNotificationsEnabled"], false);
            MessagingAppConfig = ConvertHelper.ParseString(pushNotificationsSettings["MessagingAppConfig"], "");
            PushRegistrationToken = ConvertHelper.ParseString(pushNotificationsSettings["PushRegistrationToken"], "");
            PushServerToken = ConvertHelper.ParseString(pushNotificationsSettings["PushServerToken"], "");
            // Falls back to -1 rather than 0 when ConvertHelper uses the default.
            PushNotificationBuild = ConvertHelper.ParseInt(pushNotificationsSettings["PushNotificationBuild"], -1);
            // Read from the PushServerURL column, whose capitals differ from the property name.
            PushServerUrl = ConvertHelper.ParseString(pushNotificationsSettings["PushServerURL"], "");
            IsInitialized = true;
        }
    }
}
