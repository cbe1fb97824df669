/*
 * Loads the marketplace settings from the first row of the class named by
 * GlobalConfigurationMarketplaceClassName into read-only properties. Reload fetches all columns,
 * gives missing values their defaults, decrypts the stored password, and sets IsInitialized last.
 */
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class MarketplaceConfigurationAttributes : BaseConfigurationAttributes
    {
        private const string GlobalConfigurationMarketplaceClassName = "SPSGlobalConfigurationClassMarketplace";

        public MarketplaceConfigurationAttributes()
            : base(GlobalConfigurationMarketplaceClassName)
        {
        }

        public bool IconEnabled { get; private set; }

        public string Server { get; private set; }

        public bool UseHttps { get; private set; }
        public string UserName { get; private set; }

        public string Password { get; private set; }

        public override void Reload()
        {
            var list = new FragmentRequestList
            {
                new FragmentRequestBase(GlobalConfigurationMarketplaceClassName, ColumnSelectOption.All, null)
            };
            list.Load();

            // The class must hold at least one row. With none, Rows[0] throws and IsInitialized
            // keeps its previous value.
            DataRow marketplaceSettings = list.ListDataSet.Tables[GlobalConfigurationMarketplaceClassName].Rows[0];
            // IconEnabled and UseHttps default to true, and the string settings default to an
            // empty string.
            IconEnabled = ConvertHelper.ParseBool(marketplaceSettings["IconEnabled"], true);
            Server = ConvertHelper.ParseString(marketplaceSettings["Server"], string.Empty);
            UseHttps = ConvertHelper.ParseBool(marketplaceSettings["UseHttps"], true);
            UserName = ConvertHelper.ParseString(marketplaceSettings["UserName"], string.Empty);
            var encryptedPassword = ConvertHelper.ParseString(marketplaceSettings["Password"], string.Empty);
            // Password holds the text decrypted by CryptoManager, not the stored column value.
            Password = CryptoManager.Instance.DecryptDBText(encryptedPassword);
            IsInitialized = true;
        }
    }
}
