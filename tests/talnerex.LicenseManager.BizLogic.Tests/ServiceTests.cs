using System;
using LORDALIX.F4SD.Tests;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.LicenseManager.BizLogic.Properties;
using talnerex.SPS.DataLayer;
using Valnonex.Hosting.Contracts;
using Valnonex.WorkProcess.Core.Persistance;
using Valnonex.WorkProcess.Core.Processing;
using Valnonex.WorkProcess.Core.StateManager;
using Xunit;

namespace talnerex.LicenseManager.BizLogic.Tests
{
    /// <summary>
    /// 015's starts as the engine host runs them after the module's registrator. The host loads the schema from the
    /// database first; here the types and classes the licence management looks up are put into the engine in memory,
    /// and every query then fails as it would with the database away.
    /// </summary>
    public class ServiceTests
    {
        private static readonly bool Hosted = HostedDataEngine.Start(
            ("LCMLicenseDemandType SPSUserType SPSComputerType SPSOrgUnitType SPSLocationType ASMComplexSystemType SPSAssetTypeLicense " +
            "SPSSoftwareType SPSApplicationType LCMLicenseDemandRuleType SCIApplicationType SCIApplicationUsageType").Split(' '),
            ("SPSCommonClassBase SPSComputerClassBase SPSUserClassBase LCMLicenseDemandClassBase LCMLicenseDemandClassSource SPSApplicationClassUsage " +
            "LCMLicenseModelClassBase LCMDemandEntityClassBase LCMLicenseDemandClassLicenseAssignment LCMCloudSubscriptionClassAccount LCMLicensePoolClassBase " +
            "SPSAssetClassLicenseState LCMLicenseDemandClassState SPSApplicationClassState SPSOrgUnitClassBase SPSLocationClassBase SPSCostCenterClassBase " +
            "SPSAssetClassLicense SPSAssetClassLicenseExclusiveUsage SPSAssetClassLicenseBaseLicense SPSAssetClassBase SPSSoftwareClassBase " +
            "SPSSoftwareClassRelevantLicenseModels SPSApplicationClassBase SpsInventoryClassApplication LCMLicenseDemandRuleClassBase SVCServiceBookingClassBase " +
            "LISSoftwareProductClassBase LISApplicationMatchEntryClassBase SPSSoftwareClassADGroup SPSSecurityGroupClassAD SPSActivityClassUnitOfWork " +
            "SCIApplicationClass SCIApplicationUsageClassBase").Split(' '));

        static ServiceTests()
        {
            ContainerFactory.Register(new DependencyRegistrator());
        }

        // The LIS update queues the inventory demands worker as engine work; the metering inventory creates its
        // fingerprints through the fingerprint service: both resolve from the registrator's container.
        [Fact]
        public void Engine_work_and_metering_inventory_resolve_the_registered_services()
        {
            Assert.True(Hosted);
            new ActivateEngineWork<IInventoryDemandsWorker>().Perform();

            var metering = ContainerFactory.Resolver.Get<IMeteringInventoryService>();
            StopsInTheDataLayer(() => metering.ResolveFingerprint(new ApplicationEntry { Name = "Editor", Version = "1.0" }, Guid.NewGuid()));
        }

        // The queue stores each item serialized and reads it back when it resumes; without the database the new queue
        // stops in reading its stored items.
        [Fact]
        public void Changes_applied_asynchronously_are_stored_with_their_work_item()
        {
            Assert.True(Hosted);
            var changes = new ObjectChanges { ObjectID = Guid.NewGuid() };
            changes.Classes["SPSAssetClassLicense"] = new ClassChanges { State = DataState.Modified };
            changes.Classes["SPSAssetClassLicense"].Changes["Name"] = new AttributeChanges("Name", "old", "new");

            StopsInTheDataLayer(() => ContainerFactory.Resolver.Get<ILicense>().ApplyChangesAsync(changes, true));

            var stored = (ApplyLicenseChangesWorkItem)StoredItem.RoundTrip(new ApplyLicenseChangesWorkItem(changes, true));
            Assert.Equal("new", stored.Changes.Classes["SPSAssetClassLicense"].Changes["Name"].NewValue);
        }

        private static void StopsInTheDataLayer(Action start)
        {
            Assert.Equal(typeof(SPSDataEngine).Assembly, Assert.ThrowsAny<Exception>(start).TargetSite.DeclaringType.Assembly);
        }

        private class StoredItem : ObjectPersistanceManager
        {
            private StoredItem() : base(Guid.Empty) { }

            public static IWorkItem RoundTrip(IWorkItem item) => Deserialize(Serialize(item));
        }

        // The recovery sets a retired licence active again through the state manager, with no licence state manager
        // in use before.
        [Fact]
        public void Recovery_sets_a_retired_license_active_through_the_state_manager()
        {
            Assert.True(Hosted);
            var id = Guid.NewGuid();
            var store = new StateManagerTests.MemoryStore();
            store.Write(DataSchemaHelper.LicenseStateDataDefinitionName, id, (int)LicenseState.Retired, 0, Guid.Empty);
            StateManager.Instance.Store = store;

            RecoveryObjectsManager.Instance.ActivateObject(DataSchemaHelper.SPSAssetTypeLicenseId, id, (int)LicenseState.Retired);

            Assert.Equal(LicenseState.Active, StateManager.Instance.GetState<LicenseState, LicenseStateReason>(DataSchemaHelper.SPSAssetTypeLicenseId, id).State);
        }

        // The reconciliation workflow is started with the id of the background notification it opens.
        [Fact]
        public void Reconciliation_notifications_start_through_the_web_api_client()
        {
            Assert.True(Hosted);
            Guid processId = ReconciliationWorkflowNotificationHelper.RunBackgroundProcessNotifications();

            Assert.NotEqual(Guid.Empty, processId);
            ReconciliationWorkflowNotificationHelper.FinishBackgroundProcessNotifications(processId);
        }
    }
}
