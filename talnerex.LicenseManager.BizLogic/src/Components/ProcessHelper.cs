/*
 * Holds the license manager's fixed identifiers and two small helpers. The constants and static
 * GUID fields name synchronization groups, a role, single processes grouped by area, and a set of
 * descriptors, and other components read them as keys. GetService passes a type straight to the
 * container resolver. ActivateProcessAsync starts a parameterless ActivateProcess delegate
 * asynchronously and hands the delegate itself to AsyncProcessCompleted as state. That callback
 * ends the call, logs success or failure and closes the wait handle, so callers get no result or
 * exception back.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.Hosting.Contracts;
using talnerex.LicenseManager.BizLogic.Components.Processes;

#endregion

namespace talnerex.LicenseManager.BizLogic.Components
{
    [ExcludeFromCodeCoverage]
    public static class ProcessHelper
    {
        /// <summary>
        /// These are kept as const strings rather than Guid values, so they are compile-time
        /// constants and, unlike the static Guid fields below, can appear in attribute arguments or
        /// switch labels.
        /// </summary>
        public const string AssignLicenseSyncGroup = "F5AE4C26-A8D6-47aa-9D6E-0394632CE63F";
        public const string DemandSynhronizationGroup = "0E900017-9EDB-4946-9F52-4BFE3BD375FE";

        /// <summary>
        /// A fixed identifier of the license manager role, parsed once from its literal during type
        /// initialization like every Guid field in this class.
        /// </summary>
        public static Guid LicenseManagerRole = new Guid("549D95BA-A249-46DC-91A1-9CFABE1D788F");

        #region GUIDs

        #region demand management

        /// <summary>
        /// Identifiers of the demand-handling processes. Each literal is parsed by new Guid when
        /// the type initializes, so a malformed literal added here would make the type initializer
        /// throw and every member of the class unusable.
        /// </summary>
        public static Guid ApproveDemandProcess = new Guid("AB8B52C0-AECA-460a-B23B-74AF0D976A8A");
        public static Guid DenyDemandProcess = new Guid("13482214-87E5-4a13-B3F7-1C02028D7AAB");
        public static Guid QualifyDemandProcess = new Guid("8FF8731F-3784-4e15-AA9F-4272544C3761");
        public static Guid RegisterManualDemandProcess = new Guid("7DF64D8C-E0CA-494c-9B65-31F2AEEB679A");
        public static Guid CreateDemandProcess = new Guid("989B5F4D-10C7-45b2-B592-7010C9C8914B");
        public static Guid ResetDemandProcess = new Guid("FC91B626-BAFA-4e6d-89FF-65E34C25DE43");
        public static Guid ResetIgnoredDemandProcess = new Guid("996E6819-59A2-4b81-8BDE-DE530B208FCD");
        public static Guid IgnoreDemandProcess = new Guid("3860FF51-CB99-4c19-826F-74B4655EC76B");
        public static Guid ConsolidateInactiveDemandProcess = new Guid("F0FB4A94-86D4-4876-A728-CD1CD1F99EB7");
        public static Guid ReconsolidateDemandForSoftwareSuitesProcess = new Guid("B2F04445-EC64-4149-89FF-433018B77BA2");
        public static Guid ConsolidateDemandForHostOnlyProcess = new Guid("FD8F9CF6-6C8D-477D-A191-22C913B6A338");
        public static Guid RelocateDemandTargetProcess = new Guid("FBDC703A-B1F4-40ef-B956-AB7B23DE630B");
        public static Guid SetDemandCountProcess = new Guid("F102CD3C-0A51-4ff9-AD59-359DA3BAF74E");
        public static Guid SetDemandSoftwareProcess = new Guid("9D43E0E2-A522-4cca-88CD-DF9EAE5774A4");
        public static Guid SetDemandLanguageProcess = new Guid("5ECB738F-FD2C-48b3-B896-79982116CF98");
        public static Guid SetDemandMetricProcess = new Guid("14BE4482-AE34-4a61-822F-08417EC4C0D7");
        public static Guid UnassignDemandsProcess = new Guid("80AB52CE-169D-4f5b-9E9C-39477DB48D6E");
        public static Guid DeleteDemandProcess = new Guid("FFD8BA47-CC45-4a9e-BF48-509798E5AC05");
        /// <summary>
        /// AssignLicenseProcess sits among the demand processes, while AssignDemandProcess further
        /// down sits in the license region. They hold different values, so choose by identifier and
        /// not by region.
        /// </summary>
        public static Guid AssignLicenseProcess = new Guid("C16617C9-D7F6-4809-ACD7-4DB56DC99D5F");
        public static Guid DeleteDemandTargetProcess = new Guid("29908B10-A2AB-48a0-A80D-88CDB85A9D02");
        public static Guid RemoveDemandAssignments = new Guid("A8A21019-B306-48DB-9BE6-D264839D57F7");
        public static Guid CheckinDemandProcess = new Guid("B039AFF8-DDF9-4EBC-A419-48E86624A7DD");
        public static Guid CheckoutDemandProcess = new Guid("20A8C5CF-FA67-47ED-84DA-CD1ACEC92EEE");

        #endregion

        #region license asset management

        /// <summary>
        /// Identifiers of processes that act on license assets.
        /// </summary>
        public static Guid CheckinLicenseProcess = new Guid("7D8AEB74-343D-4022-8109-FA3AD263F744");
        public static Guid CheckoutLicenseProcess = new Guid("AD0525AF-BB4D-41dd-8199-2DCEFB7B2E02");
        public static Guid RemoveBaseLicensesProcess = new Guid("B89CF282-0D3C-4302-BB09-249907100C6B");
        public static Guid AssignDemandProcess = new Guid("691EC76B-F3E2-41ae-AE8F-D063A8097600");
        public static Guid UpdateOEMComputers = new Guid("D056BC10-2909-4b02-A34C-A487A7913FCC");
        public static Guid AddBaseLicense = new Guid("B117000B-EE6B-4ec6-98CA-51D04DED2A13");
        public static Guid EndOfMaintenanceLicense = new Guid("5CAF0B48-EAA1-4FC5-A44B-FA889C7222AC");

        #endregion

        #region software and fingerprint asset management

        /// <summary>
        /// The literals here are lower case, but Guid parsing ignores case, so they equal the same
        /// values written in upper case as in the other regions.
        /// </summary>
        public static Guid CreateSoftwareFromFingerprint = new Guid("0fbedd78-d1e1-4310-9ec8-30e6988b9727");
        public static Guid AssignFingerprintsToSoftware = new Guid("f5a7e269-45e7-4f7f-a224-41d4dc151e9a");
        public static Guid ResetFingerprint = new Guid("5edd943b-8879-4084-a31a-9e66c80bc93f");
        public static Guid IgnoreFingerprint = new Guid("736ce90e-cbf2-4edf-a80f-133143fe5746");
        public static Guid AssignADGroupToSoftware = new Guid("963332eb-facc-4a84-ad0a-c019ca5edd72");
        public static Guid AssignPackageToSoftware = new Guid("34d480a0-bb95-4114-8844-f326755f6ee2");
        public static Guid UnAssignSoftwareFromFingerprint = new Guid("460c6829-0a27-4331-bbdf-7f976d227dbb");
        public static Guid UnAssignPackage = new Guid("98b9ba30-028b-4e12-8acd-3f4419a27caf");
        public static Guid UnassignADGroupFromSoftware = new Guid("a11c4af9-25b0-4838-a9e2-c1e849ea0b0d");
        public static Guid AddLicensesToSoftware = new Guid("4c292aef-a566-41a3-9e22-2e03ae3a89b9");
        public static Guid SoftwareEditSuite = new Guid("4e3c0d56-fc7a-4f8a-9518-d479ecac9bda");
        public static Guid SetAlternativeLicensing = new Guid("3ec63108-ddd6-4dad-af5e-e4ab2e1d3003");
        public static Guid DeactivateLicenseManagement = new Guid("67ce14dd-cab8-4611-a1e1-e7f946e6162e");
        public static Guid ActivateLicenseManagement = new Guid("0c2c73ce-cc7f-40bc-bf93-6a4ba08346ab");
        public static Guid DisableAutoqualify = new Guid("989949d5-1d06-4f8d-9118-d84923643906");
        /// <summary>
        /// ResetApproveDemand and ApproveDemand hold different values from ApproveDemandProcess
        /// above, so they are separate identifiers and not aliases of it.
        /// </summary>
        public static Guid ResetApproveDemand = new Guid("2d80d936-2b40-4b38-9e0d-d1f659f4b8c1");
        public static Guid EnableAutoqualify = new Guid("0ee424bd-b33d-469c-9416-728b2d672e09");
        public static Guid ApproveDemand = new Guid("9404730d-86e5-4ae5-b923-3290b9dbb958");
        public static Guid ProcessDeletedSoftware = new Guid("b742d6ff-1170-49de-8d77-ab8b1a801446");
        public static Guid DisconnectSoftwareFromLISTemplate = new Guid("6B0EAAA8-C359-4220-86AA-E2456F1676EA");

        #endregion

        #region license lease and transfer management

        /// <summary>
        /// Identifiers for leasing, transferring, merging and resetting licenses. Each Partly
        /// variant has its own value, distinct from its full counterpart.
        /// </summary>
        public static Guid LeaseLicensePartly = new Guid("272f6feb-8dce-410f-95b4-18a9ae12213a");
        public static Guid LeaseLicense = new Guid("fc4743cd-bbb6-424c-b9a9-63291d26611c");
        public static Guid TransferLicense = new Guid("39f1090a-2e20-4f2f-8c08-b79364112419");
        public static Guid TransferLicensePartly = new Guid("65b5669a-7147-4a65-a468-1afa4491e2ca");
        public static Guid MergeLicenseToParent = new Guid("a9237f7f-d24c-4fe5-b5d6-f421344b30e2");
        public static Guid ResetExpiredLicense = new Guid("d6ba47bc-4afe-4c5b-9ac5-b522b097f391");
        public static Guid ResetLicenseWithExpiredLease = new Guid("b8521e19-8f6f-4cb0-a844-58f685479c39");
        public static Guid ResetDelayedLicenseWhichCanLease = new Guid("1983a38b-a8b1-4d77-8ec0-859263b97b42");

        #endregion

        #region rule chain

        /// <summary>
        /// Identifiers for the steps of the rule chain.
        /// </summary>
        public static Guid CreateLicenseDemandRule = new Guid("8a933723-6db4-46a0-bdaa-aeb4e566f12d");
        public static Guid UpdateLicenseDemandRule = new Guid("552fa846-bd79-45a4-a163-8bd77d75de22");
        public static Guid ProcessDeleteDemand = new Guid("69b0db75-0d8f-4783-a26a-68fc503ed1aa");
        public static Guid FingerprintsAssignment = new Guid("51fb1258-61f0-4108-890d-6930bfec6664");
        public static Guid FingerprintsCreation = new Guid("13c670e0-8812-4b6c-bb22-ae2ddc1df71b");
        public static Guid LicensesAssignment = new Guid("b11984c9-50c4-448a-9e55-828b31638be9");
        public static Guid CreateSoftwareFromLisTemplate = new Guid("94453246-38e9-4ed1-a089-5ecf793a137f");

        #endregion

        /// <summary>
        /// Eight fixed descriptor identifiers kept in one array, so callers can iterate over them
        /// or test membership together.
        /// </summary>
        public static Guid[] LicenseManagerDescriptors = { 
                                                           new Guid("2CA80489-8A61-42DA-AA66-09ABCC452E65"),
                                                           new Guid("6BE6C584-F159-45F3-A047-160368CCC357"), 
                                                           new Guid("FA1DD48E-CDD6-4C98-9A98-2197887794B0"),
                                                           new Guid("6121359C-FCA2-45B9-8320-3EDF4BF290DE"), 
                                                           new Guid("36011B58-A281-4EF4-8C0B-487602A9149D"),
                                                           new Guid("54E5A340-8450-409C-99FD-53BC69C0092F"), 
                                                           new Guid("59AE16D8-B6A2-46FD-9E04-DBA180F85C99"),
                                                           new Guid("197F825F-20A7-49FF-99C9-E6753D5CB589")
                                                       };

        #endregion

        /// <summary>
        /// Returns whatever ContainerFactory.Resolver.Get yields for the type as a plain object,
        /// which the caller must cast to the service it asked for.
        /// </summary>
        public static object GetService(Type serviceType)
        {
            return ContainerFactory.Resolver.Get(serviceType);
        }

        #region active process

        /// <summary>
        /// This starts the process and returns without waiting for it. The two debug lines bracket
        /// the start, not the run, so "running..." is logged while the process may still be queued.
        /// </summary>
        public static void ActivateProcessAsync(ActivateProcess process)
        {
            LogHelper.WriteLog("Async process " + process.Method.Name + " activating...", LogType.DEBUG);
            // The delegate is passed as AsyncState so the callback can call EndInvoke on the same
            // instance. The returned IAsyncResult is not kept, so the outcome shows up only in the
            // callback's log.
            IAsyncResult result = process.BeginInvoke(AsyncProcessCompleted, process);
            LogHelper.WriteLog("Async process " + process.Method.Name + " running...", LogType.DEBUG);
        }

        /// <summary>
        /// This runs once the started process finishes, on a thread other than the one that called
        /// ActivateProcessAsync.
        /// </summary>
        private static void AsyncProcessCompleted(IAsyncResult ar)
        {
            // The cast holds only because ActivateProcessAsync passes the delegate as the state
            // object.
            ActivateProcess invokerDelegate = (ActivateProcess) ar.AsyncState;
            // EndInvoke rethrows any exception the process raised, on the callback thread. That
            // exception is logged here and the wait handle is closed in either case.
            try
            {
                invokerDelegate.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("Async process " + invokerDelegate.Method.Name + " failed: " + ex, LogType.ERROR);
                // Returning here skips the completion message, but the finally block still closes
                // the handle on the way out.
                return;
            }
            finally
            {
                // This runs on both the success and the failure path, after EndInvoke has already
                // been called.
                ar.AsyncWaitHandle.Close();
            }

            // Reached only when EndInvoke returned without throwing.
            LogHelper.WriteLog("Async process " + invokerDelegate.Method.Name + " completed.", LogType.DEBUG);
        }

        #endregion
    }
}
