/*
 * Loads the e-mail robot's global settings and its configured mailboxes from the database into
 * typed, read-only values. Reload reads one settings row from the service desk configuration
 * table, with fallbacks for the failure-time fields taken from schema default values. It then
 * loads every mailbox row, ordered by server name, and turns each row into an EmailRobotMailBox
 * through FromDataRow. Mailbox passwords and client secrets are decrypted while loading, so
 * readers of the properties see decrypted values. SetStatus changes a mailbox's status only in
 * memory and keeps FirstFailedDate marking the start of the current failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;

using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Engines;
using talnerex.SPS.Security;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    /// <summary>
    /// Global configuration for the SPSGlobalConfigurationClassServiceDesk table
    /// </summary>
    public sealed class EMailRobotConfigurationAttributes : BaseConfigurationAttributes
    {
        /// <summary>
        /// Passed to the base constructor, and also used as the class name when Reload looks up
        /// schema default values.
        /// </summary>
        private const string _dbTableName = "SPSGlobalConfigurationClassServiceDesk";

        /// <summary>
        /// Each setting is held as a Result and is assigned only when Reload finds at least one
        /// settings row; the public properties read its Value.
        /// </summary>
        private Result<bool> _enableEMailRobot;
        private Result<bool> _storeAttachedMailsAsMsg;
        private Result<int> _failedTime;
        private Result<GlobalConfigurationMailServerFailTimeUnit> _failedTimeUnit;
        private Result<Nullable<int>> _maxMailSize;
        private Result<bool> _useStrictHtmlSanitizerRules;
        /// <summary>
        /// Replaced as a whole on each Reload that gets a mailbox table back, and left as it was
        /// when that table comes back null.
        /// </summary>
        private List<EmailRobotMailBox> _mailBoxes;

        public EMailRobotConfigurationAttributes() : base(_dbTableName) { }

        #region properties

        public bool EnableEMailRobot => _enableEMailRobot.Value;
        public bool StoreAttachedMailsAsMsg => _storeAttachedMailsAsMsg.Value;
        public int FailedTime => _failedTime.Value;
        public GlobalConfigurationMailServerFailTimeUnit FailedTimeUnit => _failedTimeUnit.Value;
        public Nullable<int> MaxMailSize => _maxMailSize.Value;
        public bool UseStrictHtmlSanitizerRules => _useStrictHtmlSanitizerRules.Value;

        /// <summary>
        /// Creates and keeps an empty list on first read if no Reload has filled it, so callers get
        /// an empty list rather than null. The same list object is handed out each time, so changes
        /// made through it are seen by every reader until the next Reload replaces it.
        /// </summary>
        public IList<EmailRobotMailBox> MailBoxes => _mailBoxes ?? (_mailBoxes = new List<EmailRobotMailBox>());

        public override void Reload()
        {
            DataTable storageTable = LoadDataTable();

            // With no table or no rows, the settings fields keep whatever they held before, yet
            // mailboxes are still loaded and IsInitialized is still set.
            if (storageTable != null && storageTable.Rows.Count > 0)
            {
                // Only the first row is read; any further rows are ignored.
                DataRow firstRow = storageTable.Rows[0];

                _enableEMailRobot = firstRow.GetBoolean("EnableEmailRobot");
                _storeAttachedMailsAsMsg = firstRow.GetBoolean("StoreAttachedMailsAsMsg", true);
                // Both fallbacks are parsed from the schema's declared default values with 0 as
                // the parse fallback; the unit is that integer cast to the enum, so a schema
                // default of 2 becomes the enum member whose value is 2.
                int defaultFailedTime = ConvertHelper.ParseInt(SPSDataEngineSchemaReader.ClassGetReaderAttribute(_dbTableName, "FailedTime").DefaultValue, 0);
                GlobalConfigurationMailServerFailTimeUnit defaultFailedTimeUnit = (GlobalConfigurationMailServerFailTimeUnit) ConvertHelper.ParseInt(SPSDataEngineSchemaReader.ClassGetReaderAttribute(_dbTableName, "FailedTimeUnit").DefaultValue, 0);
                _failedTime = firstRow.GetInt32("FailedTime", defaultFailedTime);
                _failedTimeUnit = firstRow.GetEnum<GlobalConfigurationMailServerFailTimeUnit>("FailedTimeUnit", defaultFailedTimeUnit);
                _maxMailSize = firstRow.GetValue<Nullable<int>>("MaxMailSize");
                _useStrictHtmlSanitizerRules = firstRow.GetBoolean("UseStrictHtmlSanitizerRules", true);
            }

            // Mailboxes come from their own table and are requested in ascending ServerName order,
            // so MailBoxes keeps that order.
            DataTable mailBoxesTable = LoadDataTable("SPSGlobalConfigurationClassMailBox",
                req => req.AddExtension(new FragmentRequestExtensionOrdered(0, 0, new[] { "ServerName", "ASC" })));
            if (mailBoxesTable != null)
            {
                // Each row becomes a new, separately loaded EmailRobotMailBox; a table with no
                // rows yields an empty list.
                _mailBoxes = mailBoxesTable.Rows.Cast<DataRow>().Select(EmailRobotMailBox.FromDataRow).ToList();
            }

            // Set at the end whether or not either table returned data.
            IsInitialized = true;
        }

        #endregion
    }

    /// <summary>
    /// One configured mailbox of the e-mail robot, built through FromDataRow from a row of the
    /// mailbox table; apart from status and first failed date, which SetStatus changes, its values
    /// are read-only after loading.
    /// </summary>
    public class EmailRobotMailBox
    {
        private Result<string> _serverName;
        private Result<GlobalConfigurationMailServerType> _mailServerType;
        private Result<bool> _useSsl;
        private Result<bool> _ignoreAbsenceMails;
        private Result<string> _mailAddress;
        private Result<string> _account;
        private Result<string> _folder;
        private Result<string> _password;
        private Result<Nullable<DateTime>> _firstFailedDate;
        private Result<GlobalConfigurationMailboxStatus> _status;
        private Result<GlobalConfigurationTicketType> _ticketType;
        private Result<GlobalConfigurationMailFolderType> _folderType;
        private Result<GlobalConfigurationMailFolderType> _moveToFolderType;
        private Result<Guid> _category;
        private Result<Guid> _id;
        private Result<string> _moveToFolder;
        private Result<Guid> _template;
        private Result<Guid> _queue;
        private Result<Guid> _serviceConnection;
        private Result<string> _tenantID;
        private Result<string> _clientID;
        private Result<string> _clientSecret;

        private Result<bool> _processUndeliveredReports;

        #region properties

        public Guid Template => _template.Value;
        public string MoveToFolder => _moveToFolder.Value;
        public Guid Id => _id.Value;
        public Nullable<DateTime> FirstFailedDate => _firstFailedDate.Value;
        public string ServerName => _serverName.Value;
        public GlobalConfigurationMailboxStatus Status => _status.Value;
        public GlobalConfigurationMailServerType MailServerType => _mailServerType.Value;
        public bool UseSSL => _useSsl.Value;
        public bool IgnoreAbsenceMails => _ignoreAbsenceMails.Value;
        public string MailAddress => _mailAddress.Value;
        public string Account => _account.Value;
        public string Folder => _folder.Value;
        public string Password => _password.Value;
        public GlobalConfigurationTicketType TicketType => _ticketType.Value;
        public GlobalConfigurationMailFolderType FolderType => _folderType.Value;
        public GlobalConfigurationMailFolderType MoveToFolderType => _moveToFolderType.Value;
        public Guid Category => _category.Value;
        /// <summary>
        /// Exposed as QueueProfile but filled from the EQMProfile column.
        /// </summary>
        public Guid QueueProfile => _queue.Value;
        public Guid ServiceConnection => _serviceConnection.Value;
        public string TenantID => _tenantID.Value;
        public string ClientID => _clientID.Value;
        public string ClientSecret => _clientSecret.Value;

        public bool ProcessUndeliveredReports => _processUndeliveredReports.Value;

        #endregion

        #region methods

        /// <summary>
        /// Set new status and set first failed date
        /// </summary>
        /// <param name="newStatus">Status of email box</param>
        /// 
        public void SetStatus(GlobalConfigurationMailboxStatus newStatus)
        {
            // Store the original status before changed state
            GlobalConfigurationMailboxStatus originalStatus = _status.Value;

            // Handle date
            if (originalStatus == GlobalConfigurationMailboxStatus.OK && newStatus == GlobalConfigurationMailboxStatus.Failed)
            {
                // Set first failed date
                _firstFailedDate = DateTime.UtcNow;
            }
            else if (originalStatus != GlobalConfigurationMailboxStatus.OK && newStatus == GlobalConfigurationMailboxStatus.OK)
            {
                // Reset first failed date
                _firstFailedDate = (Nullable<DateTime>)null;
            }

            // Finally set the status
            _status = newStatus;
        }

        private void LoadFromDataRow(DataRow row)
        {
            // Account, EmailAddress, Password, MailFolder and MoveToFolder get an empty-string
            // fallback; ServerName, TenantID, ClientID and ClientSecret are read with none.
            _account = row.GetString("Account", string.Empty);
            _mailAddress = row.GetString("EmailAddress", string.Empty);
            // Decrypted right after reading; Decrypt passes null or empty strings through
            // unchanged, so an empty password stays empty.
            _password = row.GetString("Password", string.Empty).ConvertTo(Decrypt);
            _queue = row.GetGuid("EQMProfile");
            _template = row.GetGuid("Template");
            _folder = row.GetString("MailFolder", string.Empty);
            _folderType = row.GetEnum<GlobalConfigurationMailFolderType>("FolderType", GlobalConfigurationMailFolderType.Inbox);
            _moveToFolder = row.GetString("MoveToFolder", string.Empty);
            _moveToFolderType = row.GetEnum<GlobalConfigurationMailFolderType>("MoveToFolderType", GlobalConfigurationMailFolderType.Inbox);
            _ticketType = row.GetEnum<GlobalConfigurationTicketType>("TicketType", GlobalConfigurationTicketType.Unknown);
            // OK is the fallback status, so a later SetStatus to Failed from that state stamps a
            // new first failed date.
            _status = row.GetEnum<GlobalConfigurationMailboxStatus>("Status", GlobalConfigurationMailboxStatus.OK);
            _category = row.GetGuid("Category");
            // The server type comes from the column named Type, with POP3 as the fallback.
            _mailServerType = row.GetEnum<GlobalConfigurationMailServerType>("Type", GlobalConfigurationMailServerType.POP3);
            _serverName = row.GetString("ServerName");
            _useSsl = row.GetBoolean("UseSSL");
            _ignoreAbsenceMails = row.GetBoolean("IgnoreAbsenceMails", true);
            // Loaded as stored, so a failure period that began before this load keeps its original
            // start date.
            _firstFailedDate = row.GetValue<Nullable<DateTime>>("FirstFailedDate");
            _id = row.GetGuid("ID");
            _serviceConnection = row.GetGuid("ServiceConnection");
            _tenantID = row.GetString("TenantID");
            _clientID = row.GetString("ClientID");
            // Unlike Password, no empty-string fallback is given before decryption.
            _clientSecret = row.GetString("ClientSecret").ConvertTo(Decrypt);
            _processUndeliveredReports = row.GetBoolean("ProcessUndeliveredReports", false);
        }

        /// <summary>
        /// Used as a method group in Reload's Select; each call returns a new instance with every
        /// field loaded from the row.
        /// </summary>
        internal static EmailRobotMailBox FromDataRow(DataRow row)
        {
            EmailRobotMailBox box = new EmailRobotMailBox();
            box.LoadFromDataRow(row);
            return box;
        }

        /// <summary>
        /// Only non-empty values are sent to DecryptDBText; null and empty strings are returned as
        /// they are.
        /// </summary>
        private static string Decrypt(string encrypted) => string.IsNullOrEmpty(encrypted) ? encrypted : CryptoManager.Instance.DecryptDBText(encrypted);
        #endregion
    }
}
