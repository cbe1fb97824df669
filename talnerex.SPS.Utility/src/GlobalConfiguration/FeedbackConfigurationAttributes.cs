/*
 * Reads the feedback settings from the first row of SPSGlobalConfigurationClassFeedback and
 * decrypts the stored password. Reload must run before the properties hold values, and it sets
 * IsInitialized at the end.
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class FeedbackConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string GlobalConfigurationFeedbackClassName = "SPSGlobalConfigurationClassFeedback";

        public FeedbackConfigurationAttributes() : base(GlobalConfigurationFeedbackClassName)
        {
        }

        public bool Enabled { get; private set; }
        public string Server { get; private set; }
        public bool UseHttps { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public bool CreateIncidents { get; private set; }
        public Guid? IncidentCategory { get; private set; }

        public override void Reload()
        {
            var loader = new FragmentRequestList { new FragmentRequestBase(GlobalConfigurationFeedbackClassName, ColumnSelectOption.All) };
            loader.Load();
            // Rows[0] needs the class to hold at least one row, so an empty table throws here.
            var row = loader.ListDataSet.Tables[GlobalConfigurationFeedbackClassName].Rows[0];

            // True is the fallback for Enabled. Incident settings are read only when feedback is
            // enabled; otherwise CreateIncidents is forced to false and the category to null.
            Enabled = ConvertHelper.ParseBool(row["Enabled"], true);
            if (Enabled)
            {
                CreateIncidents = ConvertHelper.ParseBool(row["CreateIncidents"], false);
                if (CreateIncidents)
                {
                    IncidentCategory = ConvertHelper.ParseGuid(row["IncidentCategory"], Guid.Empty);
                    // An empty GUID is stored as null, so callers only need to test HasValue.
                    IncidentCategory = IncidentCategory == Guid.Empty ? null : IncidentCategory;
                }
                else
                {
                    IncidentCategory = null;
                }
            }
            else
            {
                CreateIncidents = false;
                IncidentCategory = null;
            }
            // The connection values are read whether or not Enabled is set.
            Server = ConvertHelper.ParseString(row["Server"], String.Empty);
            UseHttps = ConvertHelper.ParseBool(row["UseHttps"], true);
            UserName = ConvertHelper.ParseString(row["UserName"], String.Empty);
            var encryptedPass = ConvertHelper.ParseString(row["Password"], String.Empty);
            Password = CryptoManager.Instance.DecryptDBText(encryptedPass);

            IsInitialized = true;
        }
    }
}
