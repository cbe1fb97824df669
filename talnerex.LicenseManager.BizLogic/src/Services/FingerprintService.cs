/*
 * Exposes fingerprint operations as an IFingerprint service by passing each call straight to the
 * shared Fingerprint.Instance. Creation returns a Guid. The ignore, reset and assign methods act
 * on arrays of fingerprint object ids. Classification of imported fingerprints goes through a new
 * ImportedFingerprintsProcessor.
 */
using talnerex.LicenseManager.BizLogic;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using System;
using System.Diagnostics.CodeAnalysis;

namespace talnerex.LicenseManager.BizLogic.Services
{
    [ExcludeFromCodeCoverage]
    public class FingerprintService : IFingerprint
    {
        /// <summary>
        /// Create a fingerprint and saves it.
        /// </summary>
        public Guid CreateFingerprint(FingerprintInfo fingerprintInfo)
        {
            return Fingerprint.Instance.CreateFingerprint(fingerprintInfo);
        }

        public void IgnoreFingerprints(Guid[] fingerprintObjIds, int reason)
        {
            // The reason code is passed through unchanged, with no validation here.
            Fingerprint.Instance.IgnoreFingerprints(fingerprintObjIds, reason);
        }

        public void ResetFingerprints(Guid[] fingerprintObjIds)
        {
            Fingerprint.Instance.ResetFingerprints(fingerprintObjIds);
        }

        public void AssignFingerprints(Guid[] fingerprintObjIds, Guid softwareId)
        {
            Fingerprint.Instance.AssignFingerprints(fingerprintObjIds, softwareId);
        }

        /// <summary>
        /// Prepare new imported fingerprints
        /// </summary>
        public void ClassifyFingerprints()
        {
            // A fresh processor is created for each call, so separate runs never share a processor
            // instance.
            var importedFingerprintsProcessor = new ImportedFingerprintsProcessor();
            importedFingerprintsProcessor.Execute();
        }
    }
}
