/*
 * Builds three address book ContactSettings, for persons, business contacts and business partners,
 * from one settings row of the class named by MasterDataConfigurationClassName. Each reads its own
 * visibility, hidden status list, display expression and photo columns. Only the person settings
 * read a mapping provider, defaulting to Google, while the other two are fixed to NoMap. Each
 * loads its contact attributes only after all three are built, and IsInitialized is set last. The
 * three objects have getters only and are replaced only inside Reload.
 */
using System.Data;
using System.Linq;
using Valnonex.Common.Extensions;
using talnerex.SPS.DataLayer;
using Valnonex.Contracts.Platform.Data.AddressBook;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class MasterDataConfigurationAttributes : BaseConfigurationAttributes
    {
        public const string MasterDataConfigurationClassName = "SPSGlobalConfigurationClassMasterData";

        /// <summary>
        /// Replaced on each Reload, so callers holding an older instance keep the old settings.
        /// </summary>
        ContactSettings _addressBookPersonSettings;
        public ContactSettings AddressBookPersonSettings
        {
            get { return _addressBookPersonSettings; }
        }

        ContactSettings _addressBookBusinessContactSettings;
        public ContactSettings AddressBookBusinessContactSettings
        {
            get { return _addressBookBusinessContactSettings; }
        }

        ContactSettings _addressBookBusinessPartnerSettings;
        public ContactSettings AddressBookBusinessPartnerSettings
        {
            get { return _addressBookBusinessPartnerSettings; }
        }


        public MasterDataConfigurationAttributes()
            : base(MasterDataConfigurationClassName)
        {
        }

        public override void Reload()
        {
            var request = new FragmentRequestBase(MasterDataConfigurationClassName, ColumnSelectOption.All, null);
            request.Load();

            // Reads the first row of the table named by the request's SelectTableName. With no
            // rows this throws before any of the three settings is replaced.
            var dataRow = request.DataSet.Tables[request.SelectTableName].Rows[0];

            // HiddenStatuses is a comma-separated list of integers. Empty pieces are dropped, so
            // "3,,7," gives [3, 7]. A piece that is not an integer makes int.Parse throw
            // FormatException, which ends this Reload early.
            _addressBookPersonSettings = new ContactSettings
            {
                Visible = dataRow.GetField("PortalEmployeeIsVisible", false),
                HiddenStatuses = dataRow.GetField<string>("PortalEmployeeHiddenStatuses").IfNullOrWhiteSpace(string.Empty)
                                                                    .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                                                                    .Select(int.Parse).ToArray(),
                DisplayExpression = dataRow.GetField<string>("PortalEmployeeDisplayExpression"),
                Photo = dataRow.GetField<string>("PortalEmployeePhoto"),
                MappingType = dataRow.GetField("AddressMappingProvider", AddressMappingType.Google),
                ContactType = ContactType.Person
            };

            // Reads the same columns with the PortalBusinessContact prefix, and the map is always
            // off here.
            _addressBookBusinessContactSettings = new ContactSettings
            {
                Visible = dataRow.GetField("PortalBusinessContactIsVisible", false),
                HiddenStatuses = dataRow.GetField<string>("PortalBusinessContactHiddenStatuses").IfNullOrWhiteSpace(string.Empty)
                                                                    .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                                                                    .Select(int.Parse).ToArray(),
                DisplayExpression = dataRow.GetField<string>("PortalBusinessContactDisplayExpression"),
                Photo = dataRow.GetField<string>("PortalBusinessContactPhoto"),
                MappingType = AddressMappingType.NoMap,
                ContactType = ContactType.BusinessContact
            };

            // Reads the same columns with the PortalBusinessPartners prefix, plural unlike the
            // other two, and again with no map.
            _addressBookBusinessPartnerSettings = new ContactSettings
            {
                Visible = dataRow.GetField("PortalBusinessPartnersIsVisible", false),
                HiddenStatuses = dataRow.GetField<string>("PortalBusinessPartnersHiddenStatuses").IfNullOrWhiteSpace(string.Empty)
                                                                    .Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                                                                    .Select(int.Parse).ToArray(),
                DisplayExpression = dataRow.GetField<string>("PortalBusinessPartnersDisplayExpression"),
                Photo = dataRow.GetField<string>("PortalBusinessPartnersPhoto"),
                MappingType = AddressMappingType.NoMap,
                ContactType = ContactType.BusinessPartner
            };

            // Attributes are loaded only after all three objects exist, so a parse failure above
            // stops before any attributes are loaded.
            _addressBookPersonSettings.LoadContactAttributes();
            _addressBookBusinessContactSettings.LoadContactAttributes();
            _addressBookBusinessPartnerSettings.LoadContactAttributes();

            IsInitialized = true;
        }
    }
}
