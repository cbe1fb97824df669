/*
 * Declares the enumerations and plain property classes for search results, identities, health-card
 * raw data and tickets, plus static methods that map between the information-class and
 * search-result-class enums. cF4SDHealthCardRawData holds tables of named columns whose cells are
 * untyped objects. Its static Get* methods coerce one object to int, string, Version, DateTime or
 * double. The *ByAddressInfo methods resolve table, column and index, then pass that cell to the
 * matching converter. Each converter returns the supplied default for unsupported input and logs
 * caught exceptions through cLogManager instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using LORDALIX.Logging;

namespace LORDALIX.FASD.Base
{
    /// <summary>
    /// Values 1 through 13 are consecutive and AUTOID sits apart at 255, so any range check or loop
    /// over the numeric values must allow for that gap.
    /// </summary>
    public enum enumFasdValueType
    {
        Unknown = 0,
        STRING = 0x0001,
        GUID = 0x0002,
        INT = 0x0003,
        BIGINT = 0x0004,
        FLOAT = 0x0005,
        DATETIME = 0x0006,
        VERSION = 0x0007,
        MD5 = 0x0008,
        SID = 0x0009,
        IPV4 = 0x000A,
        IPV6 = 0x000B,
        TEXT = 0x000C,
        BOOLEAN = 0x000D,
        AUTOID = 0x00FF,
    }

    public enum enumFasdCharCaseType
    {
        none = 0,
        lower = 1,
        upper = 2,
    }

    /// <summary>
    /// Computer is 1 here but 0 in enumF4sdSearchResultClass, so a numeric cast between the two
    /// enums would turn a Computer into a search-class User; the mapping methods below translate by
    /// member instead.
    /// </summary>
    public enum enumFasdInformationClass
    {
        Unknown = -1,
        Main = 0,
        Computer = 1,
        User = 2,
        Ticket = 3
    }

    /// <summary>
    /// Phone has no counterpart in enumFasdInformationClass, which is why GetFromSearchResult folds
    /// it into User.
    /// </summary>
    public enum enumF4sdSearchResultClass
    {
        Unknown = -1,
        Computer = 0,
        User = 1,
        Phone = 2,
        Ticket = 3
    }

    public enum enumF4sdSearchResultStatus
    {
        Unknown = -1,
        Inactive = 0,
        Active = 1
    }
    
    public enum enumFasdConfigurationType
    {
        unknown = 0,
        commonIcons = 1,
        menuSections = 2,
        quickActions = 3,
        copyTemplates = 4,
        healthCard = 5,
    }

    // {"ServerVersion": "3.4.0.10","MinCockpitVersion": "1.0.0.0","ConfigRevision": 1}
    public class cFasdApiConnectionInfo
    {
        public string ServerVersion { get; set; }
        public string MinCockpitVersion { get; set; }
        public ulong ConfigRevision { get; set; }
    }

    public class cAgentApiConfiguration
    {
        public string LogonUrl {  get; set; }
        public string ApiUrl { get; set; }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        public int? OrganizationCode { get; set; }


        /// <summary>
        /// Being static, Instance is one process-wide slot shared by every reader, and the
        /// JsonIgnore attribute keeps it out of serialized configuration.
        /// </summary>
        [JsonIgnore]
        public static cAgentApiConfiguration Instance { get; set; }
    }

    public class cFasdApiSearchResultDefault
    {
        /// <summary>
        /// With no initializer, Type defaults to 0, which is Computer rather than Unknown; Status
        /// below is set to Unknown (-1) so that an unset status is not read as Inactive (0).
        /// </summary>
        public enumF4sdSearchResultClass Type { get; set; }
        public enumF4sdSearchResultStatus Status { get; set; } = enumF4sdSearchResultStatus.Unknown;
        public string Name { get; set; }
        public System.Guid id { get; set; }
        /// <summary>
        /// Infos starts as null, so callers must check it before reading entries.
        /// </summary>
        public Dictionary<string, string> Infos { get; set; }

        /// <summary>
        /// Only Computer and User have a search class; Main, Ticket and Unknown map to Unknown.
        /// </summary>
        public static enumF4sdSearchResultClass getSearchClass(enumFasdInformationClass infoClass)
        {
            switch (infoClass)
            {
                case enumFasdInformationClass.Computer:
                    return enumF4sdSearchResultClass.Computer;

                case enumFasdInformationClass.User:
                    return enumF4sdSearchResultClass.User;
            }
            return enumF4sdSearchResultClass.Unknown;
        }
    }

    public class cF4sdApiSearchResultRelation: cFasdApiSearchResultDefault
    {
        public DateTime LastUsed { get; set; }
        public double UsingLevel { get; set; }
        public List<cF4sdIdentityEntry> Identities { get; set; }
    }

    public class cF4sdIdentityEntry
    {
        public enumFasdInformationClass Class { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// Phone results map to the User class, so phone hits are resolved as user identities.
        /// </summary>
        public static enumFasdInformationClass GetFromSearchResult(enumF4sdSearchResultClass searchResult)
        {
            enumFasdInformationClass searchClass = enumFasdInformationClass.Unknown;
            switch(searchResult)
            {
                case enumF4sdSearchResultClass.Computer:
                    searchClass = enumFasdInformationClass.Computer;
                    break;

                case enumF4sdSearchResultClass.User:
                case enumF4sdSearchResultClass.Phone:
                    searchClass = enumFasdInformationClass.User;
                    break;

                default:
                    searchClass = enumFasdInformationClass.Unknown;
                    break;
            }

            return searchClass;
        }
    }

    public class cF4sdHealthCardRawDataRequest
    {
        public List<String> Tables { get; set; }
        public List<cF4sdIdentityEntry> Identities { get; set; }
        public  int    MaxAge { get; set; }
        public  System.DateTime RefTime { get; set; }
    }

    public class cF4SDHealthCardRawData
    {

        /// <summary>
        /// A column keeps its cells in order; the *ByAddressInfo methods read Values[index], so
        /// index 0 is the first cell and any index past the end falls back to the default.
        /// </summary>
        public class cHealthCardTableColumn
        {
            public string ColumnName { get; set; } = null;
            public bool IsIncomplete { get; set; } = false;

            /// <summary>
            /// Initialized so a new column has an empty list instead of null.
            /// </summary>
            public List<Object> Values { get; set; } = new List<Object>();
        }
        public class cHealthCardTable
        {
            public string Name { get; set; }
            public int StartingIndex { get; set; }
            public bool IsIncomplete { get; set; }

            public bool IsStatic { get; set; }

            /// <summary>
            /// Two-dimensional array of DateTime values, indexed the same way as the column values.
            /// </summary>
            public DateTime[,] TimeFrames { get;  set; }
            /// <summary>
            /// Created empty with the default case-sensitive string comparer, so looking up "name"
            /// will not find "Name"; assigning a new dictionary through the setter also replaces
            /// the comparer.
            /// </summary>
            public Dictionary<string, cHealthCardTableColumn> Columns { get; set; } = new Dictionary<string, cHealthCardTableColumn>();
        }
        public class cHealthCardDetailsTable
        {
            public  String                              Name { get; set; }
            public  List<String>                        Columns { get; set; }
            public  Dictionary<int, List<object[]>>     Values { get; set; }
        }

        public Guid Id { get; set; }
        /// <summary>
        /// Same comparer rule as Columns: table names are matched case-sensitively unless a
        /// replacement dictionary brings its own comparer.
        /// </summary>
        public Dictionary<String, cHealthCardTable> Tables { get; set; } = new Dictionary<string, cHealthCardTable>();

        /// <summary>
        /// Accepts int, long, double or a numeric string; other types and unparsable strings give
        /// Default. A long or double outside the int range throws OverflowException, which is
        /// logged and Default is returned.
        /// </summary>
        public static int? GetInteger(Object Value, int? Default = null)
        {
            int? ret = Default;
            if (Value == null) return ret;
            try
            {
                Type t = Value.GetType();
                if (Value is int)
                {
                    int z = (int)Value;
                    ret = z;
                } 
                // A boxed int fails this test and falls through to the else branch, which leaves
                // the int value already set in place.
                if (Value is long)
                {
                    long z = (long)Value;
                    ret = Convert.ToInt32(z);
                }
                else
                if (Value is double)
                {
                    double z = (double)Value;
                    // Convert.ToInt32 rounds to nearest even, e.g. 2.5 gives 2 and 3.5 gives 4.
                    ret = Convert.ToInt32(z);
                } 
                else
                {
                    // Any other type, such as float, decimal or short, matches no branch and
                    // leaves ret at Default.
                    var Str = Value as string;
                    if (Str != null)
                    {
                        // int.TryParse uses the current culture with integer style, so "42" and "
                        // 42 " give 42, while "4.2" or "1,000" fail and give Default.
                        if (int.TryParse(Str, out int z))
                        {
                            ret = z;
                        }
                        else
                        {
                            ret = Default;
                        }
                    }
                }
            }
            catch(Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;

        }

        /// <summary>
        /// An index outside Values throws and is logged, returning Default; a missing table or
        /// column returns Default without logging.
        /// </summary>
        public int? GetIntegerByAddressInfo(string TableName, string TableColumn, int index = 0, int? Default = null)
        {
            int? ret = Default;
            try
            {
                cHealthCardTable cTable;
                // A null Tables or a null TableName throws inside the try, so the exception is
                // logged and Default is returned instead of propagating.
                if (Tables.TryGetValue(TableName, out cTable))
                {
                    cHealthCardTableColumn cColumn;
                    if (cTable.Columns.TryGetValue(TableColumn, out cColumn))

                    {
                        // A negative or too-large index makes Values[index] throw
                        // ArgumentOutOfRangeException; the catch logs it and ret keeps Default.
                        // Default is also passed on, so an unsupported cell yields the same value
                        // as a missing column.
                        ret = GetInteger(cColumn.Values[index], Default);
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;
        }


        /// <summary>
        /// Numbers are formatted with the current culture, so 1.5 can come out as "1,5".
        /// </summary>
        public static string GetString(Object Value, string Default = null)
        {
            // ret is typed object so the int branch, the double branch and the Default fallback
            // share one exit that calls ToString; a string Value returns directly instead.
            Object ret = Default;
            try
            {
                if (Value is int)
                {
                    int z = (int)Value;
                    // Values of type long, bool, DateTime and others match no branch and yield
                    // Default, e.g. a boxed long 42 does not give "42".
                    ret = Convert.ToString(z);
                }
                else
                if (Value is double)
                {
                    double z = (double)Value;
                    ret = Convert.ToString(z);
                }
                else
                {
                    var Str = Value as string;
                    if (Str != null)
                    {
                        return Str;
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            // ret is null here only when Default is null and Value was not an int, double or
            // string, e.g. a null or long Value.
            if (ret == null)
                return null;
            return ret.ToString();

        }

        public string GetStringByAddressInfo(string TableName, string TableColumn, int index = 0, string Default = null)
        {
            Object ret = Default;
            try
            {
                cHealthCardTable cTable;
                if (Tables.TryGetValue(TableName, out cTable))
                {
                    cHealthCardTableColumn cColumn;
                    if (cTable.Columns.TryGetValue(TableColumn, out cColumn))

                    {
                        ret = GetString(cColumn.Values[index], Default);
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            if (ret == null)
                return null;
            return ret.ToString();
        }

        /// <summary>
        /// Only strings are parsed; a Version object or any other type returns Default.
        /// </summary>
        public static Version GetVersion(Object Value, Version Default = null)
        {
            Version ret = Default;
            if (Value == null) return ret;
            try
            {
                var Str = Value as string;
                if (Str != null)
                {
                    if (Version.TryParse(Str, out Version z))
                    {
                        ret = z;
                    }
                    else
                    {
                        ret = Default;
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;

        }

        public Version GetVersionByAddressInfo(string TableName, string TableColumn, int index = 0, Version Default = null)
        {
            Version ret = Default;
            try
            {
                cHealthCardTable cTable;
                if (Tables.TryGetValue(TableName, out cTable))
                {
                    cHealthCardTableColumn cColumn;
                    if (cTable.Columns.TryGetValue(TableColumn, out cColumn))

                    {
                        ret = GetVersion(cColumn.Values[index], Default);
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;
        }

        public static DateTime? GetDateTime(Object Value, DateTime? Default = null)
        {
            DateTime? ret = Default;
            if (Value == null) return ret;
            try
            {
                // A DateTime cell keeps its own Kind unchanged; only strings are tagged Utc below.
                if (Value is DateTime)
                {
                    DateTime dt = (DateTime)Value;
                    ret = dt;
                }
                else
                {
                    // Convert.ToDateTime throws FormatException on an unparsable string; the catch
                    // logs it and ret stays Default. SpecifyKind only relabels the value and does
                    // not shift the clock time, so a string read as 10:00 stays 10:00 but is
                    // marked Utc.
                    var Str = Value as string;
                    if (Str != null)
                    {
                        // Convert.ToDateTime parses using the current culture.
                        DateTime dt = Convert.ToDateTime(Str);
                        // SpecifyKind returns a new value, which is assigned back to dt so that
                        // its Kind is Utc.
                        dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                        ret = dt;
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;

        }

        public DateTime? GetDateTimeByAddressInfo(string TableName, string TableColumn, int index = 0, DateTime? Default = null)
        {
            DateTime? ret = Default;
            try
            {
                cHealthCardTable cTable;
                if (Tables.TryGetValue(TableName, out cTable))
                {
                    cHealthCardTableColumn cColumn;
                    if (cTable.Columns.TryGetValue(TableColumn, out cColumn))

                    {
                        // A Default passed here also flows into GetDateTime, so a null,
                        // unsupported or unparsable cell gives the same value as a missing table
                        // or column.
                        ret = GetDateTime(cColumn.Values[index], Default);
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;
        }
        /// <summary>
        /// Strings are parsed with the en-US format and NumberStyles.Any, so "1,234.5" gives 1234.5
        /// regardless of the machine culture; a null Value returns Default.
        /// </summary>
        public static double? GetDouble(Object Value, double? Default = null)
        {
            double? ret = Default;
            try
            {
                if (Value is int)
                {
                    int z = (int)Value;
                    ret = Convert.ToDouble(z);
                }
                else
                if (Value is long)
                {
                    long z = (long)Value;
                    // Unlike GetInteger, a long never overflows here, but values above 2^53 in
                    // magnitude lose precision when converted to double.
                    ret = Convert.ToDouble(z);
                }
                else
                if (Value is double)
                {
                    double z = (double)Value;
                    ret = z;
                }
                else
                {
                    var Str = Value as string;
                    if (Str != null)
                    {
                        // NumberStyles.Any also allows the en-US currency symbol, parentheses and
                        // exponents, so "$1,234.50" gives 1234.5, "(5)" gives -5 and "1e3" gives
                        // 1000.
                        if (double.TryParse(Str, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US").NumberFormat, out double z))
                        {
                            ret = z;
                        }
                        else
                        {
                            ret = Default;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;

        }

        public double? GetDoubleByAddressInfo(string TableName, string TableColumn, int index = 0, double? Default = null)
        {
            double? ret = Default;
            try
            {
                cHealthCardTable cTable;
                if (Tables.TryGetValue(TableName, out cTable))
                {
                    cHealthCardTableColumn cColumn;
                    if (cTable.Columns.TryGetValue(TableColumn, out cColumn))

                    {
                        ret = GetDouble(cColumn.Values[index], Default);
                    }
                }
            }
            catch (Exception E)
            {
                cLogManager.LogException(E);
            }
            return ret;
        }
    }

    /// <summary>
    /// Carries the ticket fields shared with cF4SDTicket, which inherits them; StatusId uses the
    /// status enum nested in that derived class.
    /// </summary>
    public class cF4SDTicketSummary {
        public           Guid                    TicketObjectId  { get; set; }
        public           string                  Name { get; set; }
        public           string                  Summary { get; set; }
        public           string                  Sid { get; set; }
        public           string                  Status { get; set; }
        public cF4SDTicket.enumTicketStatus      StatusId { get; set; }
        public           string                 AssetCIName { get; set; }
        public           string                 AssetName { get; set; }
    }

    /// <summary>
    /// Adds the full ticket detail on top of the summary fields. The nested enums are named from
    /// outside as cF4SDTicket.enumTicketCreationSource and cF4SDTicket.enumTicketStatus.
    /// </summary>
    public class cF4SDTicket: cF4SDTicketSummary
        {
            public enum enumTicketCreationSource
            {
                Unknown = 0,
                /// <summary>
                /// Members after Unknown take implicit values 1, 2 and 3 in declaration order, so
                /// inserting a member earlier in the list renumbers every member that follows it.
                /// </summary>
                Mail,
                Phone,
                F4SD,
            }
            public enum enumTicketStatus {
                /// <summary>
                /// UNKNOWN is 0, the value an unset StatusId holds; NEW, INPROGRESS and CLOSED
                /// follow implicitly as 1, 2 and 3.
                /// </summary>
                UNKNOWN = 0, 
                NEW, 
                INPROGRESS,
                CLOSED
            }

            public Guid AffectedUserId { get; set; }

            public Guid AssetId { get; set; }

            public DateTime CreationDate { get; set; }

            /// <summary>
            /// ClosingDate is nullable while CreationDate is not, so an open ticket can have no
            /// closing date, whereas an unset CreationDate holds DateTime.MinValue.
            /// </summary>
            public DateTime? ClosingDate { get; set; }

            public enumTicketCreationSource CreationSourceId { get; set; }

            public String CreationSource { get; set; }

            public String Description { get; set; }

            public String DescriptionHtml { get; set; }

            public Int32 PriorityId { get; set; }

            public String Priority { get; set; }

            public Guid CategoryId { get; set; }

            public String Category { get; set; }

            public String CategoryHierarchical { get; set; }

            public String CIName { get; set; }

            public String DirectLinkEdit { get; set; }

            public Guid AssetCIId { get; set; }

            public Int32 AssetSKUAssetGroupId { get; set; }

            public String AssetSKUAssetGroup { get; set; }

            public Int32 AssetSKUTypeId { get; set; }

            public String AssetSKUType { get; set; }

            public String DirectLinkPreview { get; set; }

            public String DirectLinkClose { get; set; }

            public String AffectedUser { get; set; }

            public String SolutionHtml { get; set; }

            public String Solution { get; set; }

        /// <summary>
        /// Nested inside cF4SDTicket, so code outside refers to it as
        /// cF4SDTicket.cTicketJournalItem. Each item has its own CreationDate and its own
        /// ActivityObjectId and JournalId identifiers.
        /// </summary>
        public class cTicketJournalItem
        {
            public DateTime CreationDate { get; set; }
            public String Header { get; set; }
            public String CreatedBy { get; set; }
            public String DescriptionHtml { get; set; }
            public String Description { get; set; }
            public bool IsVisibleForUser { get; set; }
            public Guid ActivityObjectId { get; set; }
            public Guid JournalId { get; set; }
        }
    }



}
