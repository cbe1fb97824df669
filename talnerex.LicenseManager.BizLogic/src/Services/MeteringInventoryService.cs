/*
 * Records metering certificates as application inventory on the computer object of the host
 * running this code. Certificates from Provider.Instance are filtered first. Then, inside one
 * SPSTransactionScope, the host's computer object is loaded and its older license-metering
 * inventory rows are marked uninstalled. After that, each certificate gets a fingerprint plus an
 * inventory row, which is created or updated. One UTC time mark taken at the start stamps every
 * row, and the uninstall pass compares dates against it. If the host has no computer object, only
 * fingerprints are created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Valnonex.Common;
using Valnonex.Hosting.Contracts;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Licensing;

namespace talnerex.LicenseManager.BizLogic.Services
{
    public class MeteringInventoryService : IMeteringInventoryService
    {
        /// <summary>
        /// Publisher written on every metering application entry, and so the Manufacturer of its
        /// fingerprint.
        /// </summary>
        static string ValnonexShortName = "Valnonex";
        static string DefaultCreatedBy = "System Measurement";
        static InventoryDetectionType LicenseMeteringInvetoryType = InventoryDetectionType.LicenseMetering;
        /// <summary>
        /// Organizational unit under which every metering fingerprint is created, regardless of
        /// which computer reports it.
        /// </summary>
        static Guid GlobalOUId = new Guid("4df735f2-b4bc-4ce8-92ee-60f40fcf5653");

        public void SyncMeteringInventory()
        {
            var certificates = GetFilteredCertificates();
            // With no usable certificates, the method returns before any transaction or computer
            // lookup, so existing inventory rows are not marked uninstalled.
            if (!certificates.Any())
                return;

            SyncMeteringInventory(certificates);
        }

        private static List<Certificate> GetFilteredCertificates()
        {
            var certificates = new List<Certificate>();
            var enumerator = Provider.Instance.Certificates;
            while (enumerator.MoveNext())
            {
                var cert = enumerator.Current as Certificate;
                // Certificates without an ID are skipped, as are those whose customer name is
                // missing or contains "!!!".
                if (string.IsNullOrWhiteSpace(cert.ID))
                    continue;

                if (cert.CustomerName == null || cert.CustomerName.Contains("!!!"))
                    continue;

                certificates.Add(cert);
            }

            return certificates;
        }

        private void SyncMeteringInventory(IReadOnlyList<Certificate> certificates)
        {
            // Captured once so that the uninstall pass and every upserted row share the same
            // timestamp.
            var timeMark = DateTime.UtcNow;
            using (var transaction = new SPSTransactionScope())
            {
                var computer = ResolveComputer();
                if (computer != null)
                {
                    // Runs before the upserts. Every installed metering row last synced before
                    // timeMark is set uninstalled, and UpdateInventoryProperties switches rows for
                    // certificates still present back on. Certificates gone since the last run
                    // therefore stay uninstalled.
                    UninstallAllApplications(computer, LicenseMeteringInvetoryType, timeMark);
                }

                foreach (var certificate in certificates)
                {
                    // Called even without a computer, because the fingerprint is created before
                    // UpsertCertificateInventory checks for null.
                    UpsertCertificateInventory(computer, certificate, timeMark);
                }

                if (computer == null)
                    LogHelper.Log.Info("Inventory: System Metering Report. Created or synchronizated fingerprints: {0} items", certificates.Count);
                else
                {
                    // The inventory edits exist only in the computer's loaded data set until this
                    // call.
                    computer.Update();
                    LogHelper.Log.Info("Inventory: System Metering Report. Created or synchronized fingerprints, installations: {0} items", certificates.Count);
                }

                // Reached only when no earlier step threw.
                transaction.Complete();
            }
        }

        private SPSObject ResolveComputer()
        {
            // The identity is the host name, the domain and the first IPv4 address of this host.
            // First throws if the host has no IPv4 address, which ends the sync before any row is
            // changed.
            var identity = new IdentityInfo
            {
                Name = Dns.GetHostName(),
                Domain = IPGlobalProperties.GetIPGlobalProperties().DomainName,
                ClientIPAddress = Dns.GetHostAddresses(Dns.GetHostName()).First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString()
            };
            var hostId = HostHelper.GetHostId(identity, false);
            // An empty id means no computer object matches, and the caller then syncs fingerprints
            // only.
            if (hostId == Guid.Empty)
                return null;

            var request = new ObjectRequest(
                SPSDataEngineSchemaReader.TypeGetIDFromName("SPSComputerType"),
                hostId,
                FragmentSelectOption.Single);
            // Both fragments are loaded because UninstallAllApplications and ResolveInventory read
            // the SPSInventoryClassApplication table from the object's data set; binary columns
            // are skipped.
            request.FragmentRequestList.Add(
                new FragmentRequestBase(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSComputerClassBase"),
                    ColumnSelectOption.AllButBinary,
                    ""));
            request.FragmentRequestList.Add(
                new FragmentRequestBase(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SPSInventoryClassApplication"),
                    ColumnSelectOption.AllButBinary,
                    ""));

            request.Load();

            return request.SpsObject;
        }

        private void UpsertCertificateInventory(SPSObject computer, Certificate certificate, DateTime timeMark)
        {
            var application = new ApplicationEntry
            {
                Name = certificate.Product,
                Version = certificate.CreationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Publisher = ValnonexShortName,

                DetectionType = ApplicationDetectionType.LicenseMetering,
                CreatedBy = DefaultCreatedBy
            };

            var fingerprintId = ResolveFingerprint(application, GlobalOUId);

            if (computer == null)
                return;

            // A certificate without an end date counts as installed on every run. Otherwise it
            // counts as installed only while its end date is later than timeMark.
            var expireTime = certificate.EndDate ?? DateTime.MaxValue;
            var installed = expireTime > timeMark;

            var inventory = ResolveInventory(computer, fingerprintId, LicenseMeteringInvetoryType);
            // When there is no row yet for this fingerprint and detection type, a new fragment
            // with a sequential id is created and attached to the computer.
            if (inventory == null)
            {
                inventory = computer.CreateFragment("SPSInventoryClassApplication", SequentialGuid.NewSqlGuid());
                computer.AddFragment("SPSInventoryClassApplication", inventory);
            }

            UpdateInventoryProperties(inventory, fingerprintId, LicenseMeteringInvetoryType, timeMark, installed);
        }

        private void UninstallAllApplications(SPSObject hostObj, InventoryDetectionType inventorySource, DateTime reportedDate)
        {
            LoggerManager.GetLog().Debug("Mark as uninstalled all application inventory ...");

            // Selects rows that read as installed (unparsable counts as true) and have this
            // detection type (unparsable counts as 1). The row's last sync date, or its last
            // change date as fallback, must also be before reportedDate. A row with neither date
            // falls back to reportedDate itself, which is not earlier than reportedDate, so it is
            // left as is.
            var inventoryRows = from row in hostObj.ObjectDataSet.Tables["SPSInventoryClassApplication"].Rows.Cast<DataRow>()
                                where ConvertHelper.ParseBool(row["Installed"], true) &&
                                      ConvertHelper.ParseInt(row["DetectionType"], 1) == (int)inventorySource &&
                                      ConvertHelper.ParseDateTime(row["LastSyncDate"], ConvertHelper.ParseDateTime(row["LastChangeDate"], reportedDate)) < reportedDate // do not override newly created inventory
                                select row;

            foreach (var inventory in inventoryRows)
            {
                inventory["Installed"] = false;
                inventory["LastChangeDate"] = reportedDate;
            }
        }

        public Guid ResolveFingerprint(ApplicationEntry application, Guid ouId)
        {
            // The product group is operating system only for entries flagged IsOs. An empty
            // CreatedBy falls back to the scan agent's application name.
            var softwareType = application.IsOs ? SoftwareProductGroup.Operatingsystem : SoftwareProductGroup.Other;
            var createdBy = !string.IsNullOrEmpty(application.CreatedBy) ? application.CreatedBy : ServerScanAgentSettings.ApplicationName;

            var fingerprint = new FingerprintInfo
            {
                Name = application.Name,
                Manufacturer = application.Publisher,
                Version = application.Version,
                Lcid = application.LCID,
                CreatedBy = createdBy,
                DetectionType = application.DetectionType,
                ProductGroup = softwareType,
                OrgUnit = ouId,
                ClassifyImmediately = false
            };

            // The fingerprint service is resolved from the container on each call; the id
            // CreateFingerprint returns is later stored as ReportedApplication.
            var fingerprintSrv = ContainerFactory.Resolver.Get<IFingerprint>();
            return fingerprintSrv.CreateFingerprint(fingerprint);
        }

        private DataRow ResolveInventory(SPSObject hostObj, Guid applicationId, InventoryDetectionType inventorySource)
        {
            DataRow inventory = null;
            var table = hostObj.ObjectDataSet.Tables["SPSInventoryClassApplication"];
            // The filter matches on this computer's object id, the fingerprint id and the numeric
            // detection type. Only the first match is used, and null tells the caller a new row is
            // needed.
            var rows = table.Select(string.Format("[Expression-ObjectID] = '{0}' AND ReportedApplication = '{1}' AND DetectionType = {2}", hostObj.ObjectID, applicationId, (int)inventorySource));
            if (rows.Length > 0)
            {
                inventory = rows[0];
            }

            return inventory;
        }

        private void UpdateInventoryProperties(DataRow inventory, Guid applicationId, InventoryDetectionType inventorySource, DateTime reportedTime, bool installed)
        {
            var wasInstalled = ConvertHelper.ParseBool(inventory["Installed"], false);
            inventory["Installed"] = installed;
            inventory["DetectionType"] = (int)inventorySource;
            inventory["LastSyncDate"] = reportedTime;
            // LastSyncDate moves on every sync, but LastChangeDate moves only when it was never
            // set or the installed state flipped. For example, a row installed on the previous run
            // and still installed keeps its old change date.
            if (ConvertHelper.ParseDateTime(inventory["LastChangeDate"], DateTime.MinValue) == DateTime.MinValue ||
                wasInstalled != installed)
                inventory["LastChangeDate"] = reportedTime;

            // An empty fingerprint id leaves any existing ReportedApplication value in place.
            if (applicationId != Guid.Empty)
                inventory["ReportedApplication"] = applicationId;
        }
    }
}
