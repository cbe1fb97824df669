 /*
  * Supplies the per-contact-type pieces of an address-book search for Employee, BusinessContact
  * and BusinessPartner: a class name, a fixed select-column fragment, a base where expression, and
  * lists of visible and mandatory attributes. Attribute settings come from the global master-data
  * configuration through GetGlobalSetting. Localized column definitions are loaded as
  * SPSContactColumnClassBase rows filtered by contact type. Most lookups catch every exception and
  * return an empty list or null, so a configuration or load failure shows up as an empty result
  * rather than an error. Any other ContactType value yields an empty string, null or false.
  */
 using Valnonex.Contracts.Platform.Data.AddressBook;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Utility
{
    public class SearchManager
    {
        /// <summary>
        /// Class names that GetClassName returns for each contact type; they are public static
        /// fields, so any assignment elsewhere changes what every later caller receives.
        /// </summary>
        public static string EmployeeClass = "SPSUserClassBase";
        public static string BusinessContactClassBase = "SPSContactClassBase";
        public static string BusinessPartnerClassBase = "SPSSupplierClassBase";

        /// <summary>
        /// Returns the fixed select-list fragment for the type, or an empty string for any other
        /// type so no extra columns are requested.
        /// </summary>
        public static string GetAdditionalColumnsByEntryType(ContactType type)
        {
            if (type == ContactType.Employee)
                return GetEmployeeAdditionalColumns();
            else if (type == ContactType.BusinessContact)
                return GetBusinessContactAdditionalColumns();
            else if (type == ContactType.BusinessPartner)
                return GetBusinessPartnerAdditionalColumns();

            return string.Empty;
        }

        /// <summary>
        /// A configured BaseWhereCondition wins outright; only when it is empty are the hidden
        /// statuses turned into a filter, e.g. hidden statuses 3 and 5 give
        /// "T(SPSCommonClassBase).=State NOT IN (3,5)".
        /// </summary>
        public static string GetBasicWhereExpressionByEntryType(ContactType type)
        {
            ContactSettings settings = GetPortalSettingsParamByEntryType(type);
            if (settings != null)
            {
                if (!string.IsNullOrEmpty(settings.BaseWhereCondition))
                    return settings.BaseWhereCondition;
            }

            // Settings are null for an unknown type or when loading them threw, and then no status
            // filter is built.
            string inStates = settings == null ? string.Empty : string.Join(",", settings.HiddenStatuses);

            // No hidden statuses means an empty expression, i.e. no base restriction at all.
            return inStates.Length > 0 ? string.Format("T(SPSCommonClassBase).=State NOT IN ({0})", inStates) : string.Empty;
        }

        public static string GetClassName(ContactType type)
        {
            if (type == ContactType.Employee)
                return SearchManager.EmployeeClass;
            else if (type == ContactType.BusinessContact)
                return BusinessContactClassBase;
            else if (type == ContactType.BusinessPartner)
                return BusinessPartnerClassBase;

            return string.Empty;
        }

        /// <summary>
        /// Passes ContactAttributeType.None, which the overload treats as "no type filter".
        /// </summary>
        public static List<string> GetVisibleAttributesByEntryType(ContactType type, bool useGlobalColumnStorage = false)
        {
            return GetVisibleAttributesByEntryType(type, ContactAttributeType.None, useGlobalColumnStorage);
        }

        /// <summary>
        /// Takes attribute names from one of two sources: the database column definitions when
        /// useGlobalColumnStorage is set, otherwise the configured settings. Primary attributes are
        /// always excluded, None matches every other type, and Distinct lists a name once even if
        /// several attributes share it. Any exception yields an empty list.
        /// </summary>
        public static List<string> GetVisibleAttributesByEntryType(ContactType type, ContactAttributeType columnType, bool useGlobalColumnStorage = false)
        {
            var cols = new List<string>();
            try
            {
                if (useGlobalColumnStorage)
                {
                    var localizedColumnList = GetLocalizedContactColumns(type);
                    cols = localizedColumnList.Where(s => s.Type != ContactAttributeType.Primary)
                        .Where(s => columnType == ContactAttributeType.None || s.Type == columnType)
                        .Select(b => b.Name)
                        .Distinct()
                        .ToList();
                }
                else
                {
                    var settings = GetPortalSettingsParamByEntryType(type);
                    if(settings != null)
                        cols = settings.Attributes.Where(s => s.Type != ContactAttributeType.Primary)
                            .Where(s => columnType == ContactAttributeType.None || s.Type == columnType)
                            .Select(b => b.Name)
                            .Distinct()
                            .ToList();
                }
            }
            catch
            {
                return new List<string>();
            }

            return cols;
        }

        /// <summary>
        /// Returns the configured settings object for the type; with useGlobalColumnStorage it
        /// first assigns each attribute's DisplayName from the loaded column definitions. Single
        /// throws when an attribute has no matching row or several rows with the same Name and Id,
        /// and the catch then turns that into null for the whole call.
        /// </summary>
        public static ContactSettings GetPortalSettingsParamByEntryType(ContactType type, bool useGlobalColumnStorage = false)
        {
            try
            {
                var gset = GetGlobalSetting(type);
                if (useGlobalColumnStorage)
                {
                    var localizedColumnList = GetLocalizedContactColumns(type);
                    // An empty definition list, from no rows or a failed load, leaves the
                    // configured display names as they are.
                    if (localizedColumnList.Count > 0)
                        gset.Attributes.ForEach(column => column.DisplayName = localizedColumnList.Single(s => s.Name.Equals(column.Name) && s.Id == column.Id).DisplayName);
                }

                return gset;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the configuration afresh on each call; an unknown type gives null, which callers
        /// test for.
        /// </summary>
        private static ContactSettings GetGlobalSetting(ContactType type)
        {
            if (type == ContactType.Employee)
                return GlobalConfigurationProvider.Instance.MasterDataConfiguration.AddressBookPersonSettings;
            else if (type == ContactType.BusinessContact)
                return GlobalConfigurationProvider.Instance.MasterDataConfiguration.AddressBookBusinessContactSettings;
            else if (type == ContactType.BusinessPartner)
                return GlobalConfigurationProvider.Instance.MasterDataConfiguration.AddressBookBusinessPartnerSettings;

            return null;
        }

        /// <summary>
        /// Treats the two attributes with the lowest Index as mandatory. For a type without
        /// settings cols stays null and null is returned; only an exception produces an empty list.
        /// </summary>
        public static List<ContactAttribute> GetMandatoryColumnsByEntryType(ContactType type)
        {
            List<ContactAttribute> cols = null;
            try
            {
                var setting = GetGlobalSetting(type);
                if (setting != null)
                    cols = setting.Attributes.OrderBy(s => s.Index).Take(2).ToList();
            }
            catch
            {
                return new List<ContactAttribute>();
            }

            return cols;
        }

        /// <summary>
        /// A type without settings counts as not visible.
        /// </summary>
        public static bool GetVisibilityForEntryType(ContactType type)
        {
            var setting = GetGlobalSetting(type);
            if (setting == null)
                return false;

            return setting.Visible;
        }

        /// <summary>
        /// Query fragment in the data layer's syntax, where T(Class).Attribute reads an attribute
        /// of a related class. Name joins last and first name with ISNULL, so a missing first name
        /// gives just the last name with no trailing comma. All three fragments expose the same
        /// aliases so results can be bound the same way.
        /// </summary>
        private static string GetEmployeeAdditionalColumns()
        {
            return @"LastName as LastNameExt, FirstName as FirstNameExt,
                    LastName + ISNULL(', ' + FirstName,'') as Name, Photo as Picture, 
                    BusinessPhone as PhoneNumber, MobilePhone as CellPhoneNumber, PrivatePhone as HomeNumber, 
					'' as Unit,
                    Position as PositionExt, Company as CompanyExt,
                    T(SPSAddressClassBase).City as City, T(SPSAddressClassBase).Street as Street, T(SPSAddressClassBase).ZIP as ZIP,
                    T(SPSAddressClassBase).Country as Country, T(SPSAddressClassBase).FederalState as FederalState,
                    T(SPSCommonClassBase).State.DisplayString  as Status, T(SPSCommonClassBase).State.Value  as StatusValue,
                    T(SPSAddressClassBase).Website as Website,
                    MailAddress as EMailExt,
                    Fax as FaxExt,
                    T(SPSCommonClassBase).CostCenter.Name as CostCenterName, T(SPSCommonClassBase).Location.Name as LocationName";
        }

        /// <summary>
        /// Unlike the employee fragment, eMail and Facsimile join the contact's own value with the
        /// address value, separated by a comma, and Unit comes from Department.
        /// </summary>
        private static string GetBusinessContactAdditionalColumns()
        {
            return @"LastName as LastNameExt, FirstName as FirstNameExt,
                    LastName + ISNULL(', ' + FirstName,'') as Name, Image as Picture, 
                    FirstPhone as PhoneNumber, MobilePhone as CellPhoneNumber,  '' as HomeNumber, 
					Department as Unit,
                    Position as PositionExt, '' as CompanyExt,
                    T(SPSAddressClassBase).City as City, T(SPSAddressClassBase).Street as Street, T(SPSAddressClassBase).ZIP as ZIP,
                    T(SPSAddressClassBase).Country as Country, T(SPSAddressClassBase).FederalState as FederalState,
                    T(SPSCommonClassBase).State.DisplayString  as Status, T(SPSCommonClassBase).State.Value  as StatusValue,
                    T(SPSAddressClassBase).Website as Website,
                    eMail + ISNULL(', ' + T(SPSAddressClassBase).eMail, '') as EMailExt,
                    Facsimile + ISNULL(', ' + T(SPSAddressClassBase).Facsimile, '') as FaxExt,
                    T(SPSCommonClassBase).CostCenter.Name as CostCenterName, T(SPSCommonClassBase).Location.Name as LocationName";
        }

        /// <summary>
        /// Partners have no person names, so Name fills both name aliases; PartnerType takes the
        /// first set flag in the order Supplier, Manufacturer, Customer, else an empty string.
        /// </summary>
        private static string GetBusinessPartnerAdditionalColumns()
        {
            return @"Name as LastNameExt, Name as FirstNameExt,
                    '' as Picture, '' as CellPhoneNumber, '' as HomeNumber, 
					'' as Unit, '' as PositionExt, '' as CompanyExt,
                    case when IsSupplier = 1 then 'Supplier' 
                    when IsManufacturer = 1 then 'Manufacturer' 
                    when IsCustomer = 1 then 'Customer'
                    else '' end as PartnerType, 
                    T(SPSAddressClassBase).City as City, T(SPSAddressClassBase).Street as Street, T(SPSAddressClassBase).ZIP as ZIP,
                    T(SPSAddressClassBase).Country as Country, T(SPSAddressClassBase).FederalState as FederalState,
                    T(SPSCommonClassBase).State.DisplayString  as Status, T(SPSCommonClassBase).State.Value  as StatusValue,
                    T(SPSAddressClassBase).Website as Website, 
                    T(SPSAddressClassBase).eMail as EMailExt, 
                    T(SPSAddressClassBase).Facsimile as FaxExt, 
                    T(SPSAddressClassBase).Phone as PhoneNumber,
                    T(SPSCommonClassBase).CostCenter.Name as CostCenterName, T(SPSCommonClassBase).Location.Name as LocationName";
        }

        /// <summary>
        /// Loads the column definitions stored for the type and maps each row to a
        /// ContactAttribute. A null DisplayName becomes empty, a missing Index becomes 0, and a
        /// missing ContactColumnType becomes None. ID and Name are cast directly, so a null there
        /// throws, and like any load failure this returns an empty list.
        /// </summary>
        public static List<ContactAttribute> GetLocalizedContactColumns(ContactType type)
        {
            List<ContactAttribute> columns = null;
            try
            {
                var additionalColumnsFragmentRequest = new FragmentRequestBase("SPSContactColumnClassBase", ColumnSelectOption.DefinedAttributes,
                    "ID as ID, " + "Name as Name, " + "DisplayName as DisplayName, " + "ContactType as ContactType, " + "ColumnClassName as ColumnClassName, " + "ColumnDisplayExpression as ColumnDisplayExpression, " + "ContactColumnType as ContactColumnType, " + "Index as Index");
                // Filters on the enum's integer value, e.g. a type whose value is 2 gives
                // "ContactType = 2".
                additionalColumnsFragmentRequest.Where = string.Format("ContactType = {0}", (int)type);
                additionalColumnsFragmentRequest.Load();
                columns = additionalColumnsFragmentRequest.DataSet.Tables[0].Rows.Cast<DataRow>().Select(r => new ContactAttribute
                {
                    Id = (Guid)r["ID"],
                    Name = (string)r["Name"],
                    DisplayName = r.IsNull("DisplayName") ? string.Empty : (string)r["DisplayName"],
                    Index = ConvertHelper.ParseInt(r["Index"], 0),
                    ColumnClassName = ConvertHelper.ParseString(r["ColumnClassName"], null),
                    ColumnDisplayExpression = ConvertHelper.ParseString(r["ColumnDisplayExpression"], null),
                    Type = (ContactAttributeType)ConvertHelper.ParseInt(r["ContactColumnType"], (int)ContactAttributeType.None)
                }).ToList();
            }
            catch
            {
                columns = new List<ContactAttribute>();
            }
            return columns;
        }
    }
}
