/*
 * Validates a software license held in an SPSObject by collecting problems as bit flags in the
 * license row's ValidationDetails column, turning them into one ValidationResult, and then
 * recomputing the license's Count. The private ValidateLicense runs the checks selected in the
 * options. Each check first clears its own flags and sets them again only if the problem still
 * exists. SetSummaryValidationStatus must run after all checks, because SetLicenseAvailability
 * reads the result it writes. A LicenseValidationContext, built once before any check, carries
 * device-restriction counts into both the OEM check and the count calculation. After
 * OnValidateLicenseCompleted subscribers run, the object is saved.
 */
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Holds no state apart from the static completion event; all checks read and write columns of
    /// the license object's data rows, so checks in one run see each other's changes.
    /// </summary>
    public static class LicenseValidation
    {
        /// <summary>
        /// Signature for completion subscribers: they receive the same transaction, license,
        /// options and save flag that the run started with, so they can add their own flags before
        /// the object is saved.
        /// </summary>
        public delegate void ValidateLicenseHandler(SPSTransaction transaction, SPSObject license, LicenseValidationOption options, bool updateData);

        /// <summary>
        /// Raised once per validation run, after the built-in checks, the summary, the count
        /// recalculation and the LastValidated stamp, but before the license is saved when
        /// updateData is true.
        /// </summary>
        public static event ValidateLicenseHandler OnValidateLicenseCompleted;

        #region public

        /// <summary>
        /// Runs every check selected by ValidateAll and saves the license without a transaction.
        /// </summary>
        public static void ValidateLicense(SPSObject license)
        {
            ValidateLicense(null, license, LicenseValidationOption.ValidateAll, true);
        }

        /// <summary>
        /// Runs only the checks whose bits are set in options and saves the license without a
        /// transaction; a check is skipped unless all bits of its option value are present.
        /// </summary>
        public static void ValidateLicense(SPSObject license, LicenseValidationOption options)
        {
            ValidateLicense(null, license, options, true);
        }

        #endregion

        #region private

        /// <summary>
        /// Within this class only the two public overloads call it, both passing no transaction and
        /// updateData true.
        /// </summary>
        private static void ValidateLicense(SPSTransaction transaction, SPSObject license, LicenseValidationOption options, bool updateData)
        {
            // Built before any check, so it reflects the RestrictedOnDevices relation as it was
            // before ValidateDeviceRestriction removes hosted devices for OEM licenses; the OEM
            // check and SetLicenseAvailability both use these counts.
            LicenseValidationContext validationContext = GetLicenseValidationContext(license);

            // Each check owns a subset of the ValidationDetails bits, so flags owned by checks
            // that are not selected in options keep their stored values.
            if ((options & LicenseValidationOption.ValidateSoftwareAssociating) == LicenseValidationOption.ValidateSoftwareAssociating)
                ValidateSoftwareAssociating(license);

            if ((options & LicenseValidationOption.ValidateCompanyCode) == LicenseValidationOption.ValidateCompanyCode)
                ValidateSoftwareCompanyCode(license);

            if ((options & LicenseValidationOption.ValidateEvidence) == LicenseValidationOption.ValidateEvidence)
                ValidateEvidence(license);

            if ((options & LicenseValidationOption.ValidateOEMLicense) == LicenseValidationOption.ValidateOEMLicense)
                ValidateOemLicense(license, validationContext);

            if ((options & LicenseValidationOption.ValidateDeviceRestriction) == LicenseValidationOption.ValidateDeviceRestriction)
                ValidateDeviceRestriction(license);

            if ((options & LicenseValidationOption.ValidateUpdateLicense) == LicenseValidationOption.ValidateUpdateLicense)
                ValidateUpdateLicense(license);

            if ((options & LicenseValidationOption.ValidateMaintenance) == LicenseValidationOption.ValidateMaintenance)
                ValidateMaintenance(license);

            if ((options & LicenseValidationOption.ValidateLicensePeriod) == LicenseValidationOption.ValidateLicensePeriod)
                ValidateLicensePeriod(license);

            if ((options & LicenseValidationOption.ValidateLicenseModel) == LicenseValidationOption.ValidateLicenseModel)
                ValidateLicenseModel(license);

            if ((options & LicenseValidationOption.ValidateAvailability) == LicenseValidationOption.ValidateAvailability)
                ValidateAvailability(license);

            if ((options & LicenseValidationOption.ValidateLicenseType) == LicenseValidationOption.ValidateLicenseType)
                ValidateLicenseType(license);

            // Must follow all checks and precede SetLicenseAvailability, which reads the
            // ValidationResult written here to choose the new Count.
            SetSummaryValidationStatus(license);
            SetLicenseAvailability(license, options, validationContext);
            // Stored as UTC; DateTime.Now.ToUniversalTime gives the same instant as
            // DateTime.UtcNow.
            license["SPSAssetClassLicense"]["LastValidated"] = DateTime.Now.ToUniversalTime();

            //register customized rules checks here
            var handler = OnValidateLicenseCompleted;
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null invocation.
            if (handler != null) handler(transaction, license, options, updateData);

            // Without updateData the row changes stay in memory only, although
            // SetLicenseAvailability has already written AssignedCount and underlay usage counts
            // to the data layer by this point.
            if (updateData)
            {
                // With a transaction, the caller's transaction is passed to Update; otherwise
                // Update is called without one.
                if (transaction != null)
                    license.Update(transaction);
                else
                    license.Update();
            }
        }

        /// <summary>
        /// Maps the accumulated flag combination onto one ValidationResult. Order matters: None
        /// means Valid; any NotDeterminable bit means Invalid, even when other bits are set; then
        /// NotAvailable alone or with ValidationError gives NotAvailable.
        /// </summary>
        private static void SetSummaryValidationStatus(SPSObject license)
        {
            DataRow currentPurchaseRow = license["SPSAssetClassLicense"];
            LicenseValidationDetails validationDetails = (LicenseValidationDetails)ConvertHelper.ParseInt(currentPurchaseRow["ValidationDetails"]);

            LicenseValidationResult validationResult;

            if (validationDetails == LicenseValidationDetails.None)
                validationResult = LicenseValidationResult.Valid;
            else if ((validationDetails & LicenseValidationDetails.NotDeterminable) > 0)
                validationResult = LicenseValidationResult.Invalid;
            else if (validationDetails == LicenseValidationDetails.NotAvailable || validationDetails == (LicenseValidationDetails.NotAvailable | LicenseValidationDetails.ValidationError))
                validationResult = LicenseValidationResult.NotAvailable;
            else
            {
                // Only period, maintenance and availability problems are tolerated. For example,
                // NotInPeriodOfTime | MissingMaintenance yields Unchecked and MissingMaintenance |
                // NotAvailable yields NotAvailable, while NotInPeriodOfTime | MissingSoftware
                // matches no listed combination and falls through to Invalid.
                if (validationDetails == LicenseValidationDetails.NotInPeriodOfTime || 
                    validationDetails == LicenseValidationDetails.MissingMaintenance || 
                    validationDetails == (LicenseValidationDetails.NotInPeriodOfTime | LicenseValidationDetails.MissingMaintenance) ||
                    validationDetails == (LicenseValidationDetails.NotInPeriodOfTime | LicenseValidationDetails.NotAvailable) || 
                    validationDetails == (LicenseValidationDetails.MissingMaintenance | LicenseValidationDetails.NotAvailable) || 
                    validationDetails == (LicenseValidationDetails.NotInPeriodOfTime | LicenseValidationDetails.MissingMaintenance | LicenseValidationDetails.NotAvailable))
                {
                    if ((validationDetails & LicenseValidationDetails.NotAvailable) == LicenseValidationDetails.NotAvailable)
                        validationResult = LicenseValidationResult.NotAvailable;
                    else
                        validationResult = LicenseValidationResult.Unchecked;
                }
                else
                {
                    // Any other flag, such as MissingProof or ValidationError on its own, makes
                    // the license Invalid.
                    validationResult = LicenseValidationResult.Invalid;
                }
            }

            currentPurchaseRow["ValidationResult"] = (int)validationResult;
        }

        /// <summary>
        /// Applies only to subscription license types; every other type ends with the three period
        /// flags cleared. The dates come from the maintenance row, not from the license row.
        /// </summary>
        private static void ValidateLicensePeriod(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            DataRow maintenance = license["SPSAssetClassLicenseMaintenance"];

            // A missing ValidFrom falls back to DateTime.MinValue and a missing ValidUntil to
            // DateTime.MaxValue, so an absent end date never counts as expired.
            DateTime validFrom = ConvertHelper.UTCtoLocalTime(ConvertHelper.ParseDateTime(maintenance["ValidFrom"], DateTime.MinValue), TimeZoneInfo.Local);
            DateTime validUntil = ConvertHelper.UTCtoLocalTime(ConvertHelper.ParseDateTime(maintenance["ValidUntil"], DateTime.MaxValue), TimeZoneInfo.Local);
            // The comparisons below use only the Date part of each converted value.
            DateTime today = ConvertHelper.UTCtoLocalTime(DateTime.UtcNow.Date, TimeZoneInfo.Local);

            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            LicenseTypeDetails licenseTypeDetails = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType);

            LicenseValidationDetails details = LicenseValidationDetails.None;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.NotInPeriodOfTime);
            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.MissingPeriodOfTime);
            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.ExpectedPeriodOfTime);

            if (licenseTypeDetails.IsSubscription)
            {
                // Detects the MinValue fallback by converting MinValue the same way, which marks a
                // subscription with no start date as MissingPeriodOfTime. The branches exclude
                // each other: a ValidUntil one day before today sets NotInPeriodOfTime, and only a
                // non-expired period is checked for a start date after today.
                if (validFrom == ConvertHelper.UTCtoLocalTime(DateTime.MinValue, TimeZoneInfo.Local))
                    details = LicenseValidationDetails.MissingPeriodOfTime;
                else if (validUntil.Date < today.Date)
                    details = LicenseValidationDetails.NotInPeriodOfTime;
                else if (validFrom.Date > today.Date)
                    details |= LicenseValidationDetails.ExpectedPeriodOfTime;
            }

            // Passing None leaves ValidationDetails untouched, so a non-subscription license keeps
            // the period bits cleared above.
            UpdateLicenseValidationDetails(glicense, details);
        }

        /// <summary>
        /// Unlike ValidateLicensePeriod, compares the stored ValidUntil with the current UTC date
        /// without any local-time conversion. Both maintenance bits are cleared first, and types
        /// without IsMaintenance return with them cleared.
        /// </summary>
        private static void ValidateMaintenance(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            DataRow currentMaintenance = license["SPSAssetClassLicenseMaintenance"];
            DateTime today = DateTime.UtcNow;
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            LicenseTypeDetails licenseTypeDetails = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType);

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.MissingMaintenance);
            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.WrongMinorVersion);

            if (!licenseTypeDetails.IsMaintenance)
                return;

            // A missing ValidUntil falls back to DateTime.MinValue, so a maintenance license with
            // no end date is always flagged MissingMaintenance.
            if (ConvertHelper.ParseDateTime(currentMaintenance["ValidUntil"], DateTime.MinValue).Date < today.Date)
                UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.MissingMaintenance);

            // WrongMinorVersion is set when the linked software's NonSpecificVersion value is not
            // true, using false as the fallback; with no software linked, this part is skipped.
            Guid softwarePackageId = ConvertHelper.ParseGuid(glicense["Software"], Guid.Empty);

            if (softwarePackageId != Guid.Empty)
            {
                var root = ConvertHelper.ParseBool(talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.SPSSoftwareClassBaseId, softwarePackageId, "NonSpecificVersion"), false);

                if(!root)
                    UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.WrongMinorVersion);
            }
        }

        /// <summary>
        /// Only Oem type licenses can get OEM_DeviceAssignmentMissing; for any other type the bit
        /// is just cleared.
        /// </summary>
        private static void ValidateOemLicense(SPSObject license, LicenseValidationContext validationContext)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            LicenseValidationDetails details = LicenseValidationDetails.None;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.OEM_DeviceAssignmentMissing);

            //OEM
            if (licenseType == LicenseType.Oem)
            {
                int purchasedCount = ConvertHelper.ParseInt(glicense["PurchasedCount"], 0);
                bool purchasedCountInfinite = ConvertHelper.ParseBool(glicense["PurchasedCountInfinite"]);

                // For example, a limited license with PurchasedCount 3 is flagged when 0 or 5
                // relevant devices are assigned and passes with 1 to 3. An unlimited one is
                // flagged only when the allowUnlimitedForOEMLicenses setting is off.
                if // unlimited && don't allow for unlimited
                (purchasedCountInfinite && !validationContext.AllowUnlimitedForOemLicenses
                 // OR limited && (relevant device count == 0 || assigned count > purchased count)
                 || (!purchasedCountInfinite && (validationContext.RelevantRestrictedToDeviceCount == 0 || validationContext.RelevantRestrictedToDeviceCount > purchasedCount)))
                {
                    details = LicenseValidationDetails.OEM_DeviceAssignmentMissing;
                }
            }
            UpdateLicenseValidationDetails(glicense, details);
        }

        /// <summary>
        /// Returns before touching ComplianceStatus when no license model is linked, so a stored
        /// ComplianceStatus bit is kept in that case.
        /// </summary>
        private static void ValidateDeviceRestriction(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            Guid licenseModelID = ConvertHelper.ParseGuid(glicense["LicenseModel"], Guid.Empty);
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            
            if (licenseModelID == Guid.Empty)
                return;

            // The consolidation type of the linked license model decides how restricted devices
            // are treated below.
            DemandConsolidationType consolidationType = (DemandConsolidationType)ConvertHelper.ParseInt(talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.LCMLicenseModelClassBaseId, licenseModelID, "ConsolidationType"));

            LicenseValidationDetails details = LicenseValidationDetails.None;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.ComplianceStatus);

            // Reads the current RestrictedOnDevices references; with none of them,
            // ComplianceStatus stays cleared.
            ArrayList restrictedOnDeviceIDs = license.Related["SPSAssetClassLicense", "RestrictedOnDevices"].GetRef();

            if (restrictedOnDeviceIDs.Count > 0)
            {
                // An Instance consolidation model sets ComplianceStatus whenever any device is
                // restricted, whatever the license type.
                if (consolidationType == DemandConsolidationType.Instance)
                {
                    details = LicenseValidationDetails.ComplianceStatus;
                }
                else if(licenseType == LicenseType.Oem) //remove devices that run on a host
                {
                    // For Oem type licenses of other consolidation types, this finds which
                    // restricted devices are computers with a Host and removes those references
                    // from the in-memory relation. It sets no flag.
                    FragmentRequestBase hostsRequest = new FragmentRequestBase(DataSchemaHelper.SPSComputerClassBaseId, ColumnSelectOption.None, @"T(LCMDemandEntityClassBase).ID AS DeviceId");
                    hostsRequest.AllowDistinct = true;
                    hostsRequest.SuppressSecurityColumns = true;
                    hostsRequest.SuppressTypeIDHelperColumn = true;
                    // The IN condition is built from the restricted device IDs, so only those
                    // devices are examined.
                    hostsRequest.Where = @"Host IS NOT NULL AND " + DataLayerHelper.BuildInCondition("T(LCMDemandEntityClassBase).ID", restrictedOnDeviceIDs.Cast<Guid>());
                    hostsRequest.Load();

                    foreach (DataRow row in hostsRequest.DataSet.Tables[0].Rows)
                    {
                        Guid deviceId = ConvertHelper.ParseGuid(row["DeviceId"]);
                        license.Related["SPSAssetClassLicense", "RestrictedOnDevices"].RemoveRef(deviceId);
                    }
                }
            }

            UpdateLicenseValidationDetails(glicense, details);
        }

        /// <summary>
        /// Proof of purchase is an invoice or order number on the order row, or a linked purchase
        /// contract or contract items. The numbers are trimmed, so values made only of whitespace
        /// count as absent.
        /// </summary>
        private static void ValidateEvidence(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            DataRow glorder = license["SPSAssetClassOrder"];
            string invoiceNum = ConvertHelper.ParseString(glorder["InvoiceNumber"], String.Empty).Trim();
            string orderNum = ConvertHelper.ParseString(glorder["OrderNumber"], String.Empty).Trim();
            int purchaseContract = license.GetRef("SPSAssetClassBase", "PurchaseContract").Rows.Count;
            int contractItems = license.GetRef("SPSAssetClassBase", "ContractItems").Rows.Count;
            int supplier = license.GetRef("SPSAssetClassBase", "Supplier").Rows.Count;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.MissingProof);

            // No number and no contract reference at all gives MissingProof.
            if (invoiceNum.Length == 0 && orderNum.Length == 0 && purchaseContract == 0 && contractItems == 0)
            {
                UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.MissingProof);
            }
            else if ((!string.IsNullOrEmpty(invoiceNum) || !string.IsNullOrEmpty(orderNum)) && (purchaseContract == 0 && contractItems == 0))
            {
                if (supplier == 0)
                    UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.MissingProof);
            }
        }

        /// <summary>
        /// Sets MissingLicenseModel when no license model is linked; ValidateDeviceRestriction and
        /// GetLicenseValidationContext also read this column.
        /// </summary>
        private static void ValidateLicenseModel(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            Guid licenseModelID = ConvertHelper.ParseGuid(glicense["LicenseModel"], Guid.Empty);

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.MissingLicenseModel);

            if (licenseModelID == Guid.Empty)
            {
                UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.MissingLicenseModel);
            }
        }

        /// <summary>
        /// Sets MissingSoftware when the Software column yields Guid.Empty.
        /// </summary>
        private static void ValidateSoftwareAssociating(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            Guid softwareID = ConvertHelper.ParseGuid(glicense["Software"], Guid.Empty);

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.MissingSoftware);

            if (softwareID == Guid.Empty)
            {
                UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.MissingSoftware);
            }
        }

        /// <summary>
        /// Maps the license's own OU to its tenant organizational unit and compares it with the OU
        /// stored on the linked software, which falls back to LicenseTransfer.GlobalOrgUnitID.
        /// CompanyCodeMismatch is cleared and re-evaluated only when both the OU and Software are
        /// set; otherwise the stored bit is left as it was.
        /// </summary>
        private static void ValidateSoftwareCompanyCode(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            DataRow glcommon = license["SPSCommonClassBase"];
            Guid softwareID = ConvertHelper.ParseGuid(glicense["Software"], Guid.Empty);
            Guid softwareOUID = ConvertHelper.ParseGuid(glcommon["OU"], Guid.Empty);

            if (softwareOUID != Guid.Empty && softwareID != Guid.Empty)
            {
                ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.CompanyCodeMismatch);
                Guid licenseOUID = ConvertHelper.ParseGuid(talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue("SPSSoftwareClassBase", softwareID, @"T(SPSCommonClassBase).OU"), LicenseTransfer.GlobalOrgUnitID);
                Guid licenseCompanyID = MultiTenancyManager.Instance.GetTenantOrganizationalUnit(softwareOUID);
                if (licenseCompanyID != licenseOUID)
                    UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.CompanyCodeMismatch);
            }
        }

        /// <summary>
        /// For types whose details report NeedsBaseLicense, checks that the base licenses linked
        /// through association rows can cover this license. Every failure is reported as the single
        /// ValidationError bit.
        /// </summary>
        private static void ValidateUpdateLicense(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            LicenseValidationDetails details = LicenseValidationDetails.None;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.ValidationError);
            LicenseTypeDetails licenseTypeDetails = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType);

            //UUP or upgrade, ...
            if (licenseTypeDetails.NeedsBaseLicense)
            {
                //update license
                int purchasedCount = ConvertHelper.ParseInt(glicense["PurchasedCount"], 0);
                bool purchasedCountInfinite = ConvertHelper.ParseBool(glicense["PurchasedCountInfinite"]);
                // Two identifiers are used: the object ID keys the association rows, while the
                // license row's ID keys the cycle lookup.
                Guid glicenseObjId = license.ID;
                Guid glicenseID = ConvertHelper.ParseGuid(glicense["ID"]);

                // Each row is one association to a base license and carries that base's counts and
                // result plus the association's own Count and Factor.
                DataRowCollection baseLicenses = GetBaseLicenses(glicenseObjId);

                //UUP or upgrade have at least one base license
                if (baseLicenses.Count > 0)
                {
                    // A cycle outranks every other outcome. Not-yet-calculated bases with no
                    // invalid base give ValidationError. When invalid bases exist as well,
                    // evaluation continues with the counts, where invalid bases add nothing to the
                    // associated count.
                    bool existNotCalculated = ExistNotCalculatedLicenses(baseLicenses);
                    bool existInvalid = ExistInvalidLicenses(baseLicenses);
                    bool isCyclic = IsUpgradeChainCycled(glicenseID);
                    
                    if (isCyclic)
                    {
                        details = LicenseValidationDetails.ValidationError;
                        LogHelper.WriteLog($"Validate base license chain: {glicenseObjId}, current chain is CYCLED!!!", LogType.DEBUG);
                    }
                    else if (existNotCalculated && !existInvalid)
                    {
                        details = LicenseValidationDetails.ValidationError;
                    }
                    else
                    {
                        int baseUnlimitedCount = GetBaseUnlimitedLicenseCount(baseLicenses);
                        int baseAssociatedCount = GetBaseAssociatedLicenseCount(baseLicenses);

                        // No unlimited base and a floored associated count of 0 means nothing
                        // covers this license.
                        if (baseUnlimitedCount == 0 && baseAssociatedCount == 0)
                        {
                            details = LicenseValidationDetails.ValidationError;
                        }
                        else
                        {
                            // For an unlimited license, exactly one unlimited base mixed with a
                            // positive associated count is an error.
                            if (purchasedCountInfinite)
                            {
                                if (baseUnlimitedCount == 1 && baseAssociatedCount > 0)
                                {
                                    details = LicenseValidationDetails.ValidationError;
                                }
                            }
                            else
                            {
                                // For a limited license, mixing unlimited bases with associated
                                // counts is an error. For types other than Upgrade, so is more
                                // associated coverage than purchased, for example 12 against
                                // PurchasedCount 10. Upgrade types may exceed it because their
                                // Count is later capped at PurchasedCount.
                                if ((baseUnlimitedCount > 0 && baseAssociatedCount > 0) ||
                                    (licenseType != LicenseType.Upgrade && baseAssociatedCount > purchasedCount))
                                {
                                    details = LicenseValidationDetails.ValidationError;
                                }
                            }
                        }
                    }
                        
                }
                else
                {
                    // A license that needs a base but has no base license rows is always an error.
                    details = LicenseValidationDetails.ValidationError;
                }
            }

            UpdateLicenseValidationDetails(glicense, details);
        }
        
        /// <summary>
        /// Loads the association rows of one license by object ID. The projection gives the base
        /// license's purchased and current counts, its infinity flags and ValidationResult, and the
        /// association's Count as AssocCount, its Factor and AllowUpgradeToUnlimited. The [Count]
        /// alias holds the base license's state count, not the association's.
        /// </summary>
        private static DataRowCollection GetBaseLicenses(Guid updateLicenseObjId)
        {
            FragmentRequestBase fbl = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.None, @"
							BaseLicense, 
							BaseLicense.PurchasedCount AS PurchasedCount,
							BaseLicense.PurchasedCountInfinite AS PurchasedCountInfinite,
							BaseLicense.T(SPSAssetClassLicenseState).[Count] AS [Count],
							BaseLicense.T(SPSAssetClassLicenseState).CountInfinite AS CountInfinite, 
							[Count] AS AssocCount, 
							Factor,
							AllowUpgradeToUnlimited,
							BaseLicense.ValidationResult AS ValidationResult");
            fbl.Where = string.Format("[Expression-ObjectID] = '{0}'", updateLicenseObjId);
            fbl.SuppressSecurityColumns = true;
            fbl.SuppressTypeIDHelperColumn = true;
            fbl.Load();
            DataRowCollection baseLicenses = fbl.DataSet.Tables[fbl.SelectTableName].Rows;
            return baseLicenses;
        }

        /// <summary>
        /// Counts rows of LicenseUpgradeCycledChains whose UpdateID is this license row's ID; any
        /// positive count returns true.
        /// </summary>
        private static bool IsUpgradeChainCycled(Guid updateLicenseId)
        {
            bool isCycled = false;
            string sql = $"SELECT Count('') as ChainsCount from [LicenseUpgradeCycledChains] WHERE UpdateID = '{updateLicenseId}'";
            
            DataRowCollection rows = DataLayerHelper.GetValuesCollection(sql);

            // An empty result, or a ChainsCount that is not a positive number, returns false.
            if (rows.Count > 0)
            {
                int chainCount = ConvertHelper.ParseInt(rows[0]["ChainsCount"], 0);

                if(chainCount > 0)
                {
                    isCycled = true;
                }
            }

            return isCycled;
        }

        /// <summary>
        /// Flags NotAvailable when Availability differs from 1 or no license pool is linked. A
        /// missing Availability is read as 1, so only the pool decides in that case.
        /// </summary>
        private static void ValidateAvailability(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            Guid licensePool = ConvertHelper.ParseGuid(glicense["LicensePool"], Guid.Empty);
            int availability = ConvertHelper.ParseInt(glicense["Availability"], 1);
            LicenseValidationDetails details = LicenseValidationDetails.None;

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.NotAvailable);

            if (availability != 1 || licensePool == Guid.Empty)
            {
                details = LicenseValidationDetails.NotAvailable;
            }

            UpdateLicenseValidationDetails(glicense, details);
        }

        /// <summary>
        /// License types whose details report IsNoLicense get NotDeterminable, which
        /// SetSummaryValidationStatus turns into Invalid regardless of other bits.
        /// </summary>
        private static void ValidateLicenseType(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
            LicenseTypeDetails licenseTypeDetails = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType);

            ExcludeLicenseValidationDetails(glicense, LicenseValidationDetails.NotDeterminable);

            if (licenseTypeDetails.IsNoLicense)
            {
                UpdateLicenseValidationDetails(glicense, LicenseValidationDetails.NotDeterminable);
            }
        }

        /// <summary>
        /// Writes Count and CountInfinite on the state row in one of three branches, chosen by
        /// license type, options and the number of relevant restricted devices. It then
        /// redistributes the resulting Count over association rows that name this license as their
        /// base. The first branch needs NeedsBaseLicense and the other two exclude it, and those
        /// two split on RelevantRestrictedToDeviceCount, so at most one branch writes.
        /// </summary>
        private static void SetLicenseAvailability(SPSObject license, LicenseValidationOption options, LicenseValidationContext validationContext)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            DataRow glcount = license["SPSAssetClassLicenseState"];
            LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);

            int purchasedCount = ConvertHelper.ParseInt(glicense["PurchasedCount"], 0);
            bool purchasedCountInfinite = ConvertHelper.ParseBool(glicense["PurchasedCountInfinite"]);
            // Read after SetSummaryValidationStatus, so it reflects this run's checks.
            LicenseValidationResult validationResult = (LicenseValidationResult)ConvertHelper.ParseInt(glicense["ValidationResult"], 0);
            LicenseTypeDetails licenseTypeDetails = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType);

            // update license - needs base license Recalculates count 
            // no upgradeable license - -> purchasedCount Recalculates count 
            // OEM license - Recalculates count due to restricted to devices
            if (licenseTypeDetails.NeedsBaseLicense &&
                (options & LicenseValidationOption.ValidateUpdateLicense) == LicenseValidationOption.ValidateUpdateLicense)
            {
                int newCount = 0;
                decimal orderCountSum = decimal.Zero;
                bool countInfinite = false;

                // Only Valid or Unchecked licenses get a computed count; any other result leaves
                // newCount at 0.
                if (validationResult == LicenseValidationResult.Valid || validationResult == LicenseValidationResult.Unchecked)
                {
                    Guid glicenseObjId = license.ID;
                    DataRowCollection baseLicenses = GetBaseLicenses(glicenseObjId);
                    int baseUnlimitedCount = GetBaseUnlimitedLicenseCount(baseLicenses);

                    // With any unlimited base, the license takes its device-adjusted count, or
                    // becomes unlimited if it was purchased unlimited.
                    if (baseUnlimitedCount > 0)
                    {
                        if (purchasedCountInfinite)
                        {
                            countInfinite = true;
                        }
                        else
                        {
                            newCount = validationContext.CountWithRestrictedToDevicesConsidered;
                        }
                    }
                    else if (baseUnlimitedCount == 0)
                    {
                        // Loads this license's association rows together with each base license's
                        // counts and result, so AssignedCount can be recomputed and saved through
                        // this object.
                        ObjectRequest oreq = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, glicenseObjId, FragmentSelectOption.None);
                        FragmentRequestBase fauls = new FragmentRequestBase(DataSchemaHelper.SPSAssetClassLicenseBaseLicenseId, ColumnSelectOption.NoneWithID, @"[Count], Factor, AssignedCount, BaseLicense,
							BaseLicense.PurchasedCount AS BaseLicensePurchasedCount,
							BaseLicense.T(SPSAssetClassLicenseState).[Count] AS BaseLicenseCount,
							BaseLicense.ValidationResult AS BaseLicenseValidationResult,
							BaseLicense.[Expression-ObjectId] AS BaseLicenseObjId,
							BaseLicense.Type.NeedsBase AS NeedBaseLicense");

                        oreq.FragmentRequestList.Add(fauls);
                        oreq.Load();

                        DataTable baseLicenseTable = fauls.DataSet.Tables["SPSAssetClassLicenseBaseLicense"];
                        BaseLicenseInfoCollection baseLicenseInfos = new BaseLicenseInfoCollection();

                        // Allocates each association's requested Count against what remains of its
                        // base license. Example: a Valid base with Count 10 and 7 assigned
                        // elsewhere has 3 available. An association asking for 5 with Factor 2
                        // then gets AssignedCount 3 and adds 6 to orderCountSum.
                        foreach (DataRow dr in baseLicenseTable.Rows)
                        {
                            Guid baseLicenseId = ConvertHelper.ParseGuid(dr["BaseLicense"]);
                            int assocCount = ConvertHelper.ParseInt(dr["Count"], 0);
                            decimal factor = ConvertHelper.ParseDecimal(dr["Factor"]);
                            Guid updateLicenseObjId = ConvertHelper.ParseGuid(dr["BaseLicenseObjId"]);
                            bool needsBaseLicense = ConvertHelper.ParseBool(dr["NeedBaseLicense"]);

                            // A base license listed on several association rows is set up once;
                            // later rows share its remaining AvailableCount, which is reduced
                            // after every allocation.
                            BaseLicenseInfo baseLicenseInfo = baseLicenseInfos.Find(baseLicenseId);
                            if (baseLicenseInfo == null)
                            {
                                int baseLicensePurchasedCount = ConvertHelper.ParseInt(dr["BaseLicensePurchasedCount"], 0);
                                int baseLicenseCount = ConvertHelper.ParseInt(dr["BaseLicenseCount"], 0);
                                LicenseValidationResult baseLicenseValidationResult = (LicenseValidationResult)ConvertHelper.ParseInt(dr["BaseLicenseValidationResult"], 0);

                                // Sums AssignedCount over other licenses' associations to the same
                                // base, counting only licenses that have a state and a Valid or
                                // Unchecked result. This license's own rows are excluded, so its
                                // previous assignment does not reduce availability.
                                int baseLicenseAssociatedCount = ConvertHelper.ParseInt(DataLayerHelper.GetValue(@"SPSAssetClassLicenseBaseLicense assoc
						INNER JOIN SPSAssetClassLicense ul ON assoc.[Expression-ObjectID] = ul.[Expression-ObjectID]
						INNER JOIN SPSAssetClassLicenseState c ON assoc.[Expression-ObjectID] = c.[Expression-ObjectID]", @"SUM(ISNULL(assoc.[AssignedCount], 0))",
								 $@"assoc.BaseLicense = '{baseLicenseId}'
									AND assoc.[Expression-ObjectID] <> '{glicenseObjId}'
									AND c.State IS NOT NULL
									AND ul.ValidationResult IN ({(int)LicenseValidationResult.Valid}, {(int)LicenseValidationResult.Unchecked})"), 0);

                                int available = 0;
                                // A Valid base offers its current Count minus those assignments,
                                // an Unchecked base offers its PurchasedCount minus them, and any
                                // other result offers nothing; availability never goes below 0.
                                if (baseLicenseValidationResult == LicenseValidationResult.Valid)
                                {
                                    if (baseLicenseAssociatedCount < baseLicenseCount)
                                        available = baseLicenseCount - baseLicenseAssociatedCount;
                                }
                                else if (baseLicenseValidationResult == LicenseValidationResult.Unchecked)
                                {
                                    // When the base itself needs a base license, its purchased
                                    // count is replaced by the factor-weighted sum of
                                    // AssignedCount over its own associations.
                                    if (needsBaseLicense)
                                    {
                                        // Ignore val state of update license(s) if update has non upgradeable license as base license.
                                        baseLicensePurchasedCount = ConvertHelper.ParseInt(DataLayerHelper.GetValue(@"SPSAssetClassLicenseBaseLicense assoc", @"SUM(ISNULL(assoc.[AssignedCount] * assoc.Factor, 0))",
                                            $@"assoc.[Expression-ObjectID] = '{updateLicenseObjId}'"), 0);
                                    }

                                    if (baseLicenseAssociatedCount < baseLicensePurchasedCount)
                                        available = baseLicensePurchasedCount - baseLicenseAssociatedCount;
                                }

                                baseLicenseInfo = baseLicenseInfos.Add(baseLicenseId, available, false, baseLicenseValidationResult, assocCount);
                            }
                            else
                            {
                                baseLicenseInfo.AssocCount = assocCount;
                            }

                            // AssignedCount is capped at what the base still has available.
                            int assignedCount = baseLicenseInfo.AssocCount;
                            if (assignedCount > baseLicenseInfo.AvailableCount)
                            {
                                assignedCount = baseLicenseInfo.AvailableCount;
                            }

                            dr["AssignedCount"] = assignedCount;

                            orderCountSum += (assignedCount * factor);

                            baseLicenseInfo.AvailableCount -= assignedCount;

                        }

                        // Saves the recomputed AssignedCount values on the association rows at
                        // once, independent of the run's updateData flag.
                        oreq.SpsObject.Update();

                        // Fractional totals caused by factors are floored, so 7.5 becomes 7.
                        newCount = (int)Math.Floor(orderCountSum);
                    }
                }

                // An Unchecked license ends with no count, even though the allocation above ran
                // and saved AssignedCount.
                if (validationResult == LicenseValidationResult.Unchecked)
                {
                    countInfinite = false;
                    newCount = 0;
                }

                glcount["CountInfinite"] = countInfinite;

                // Count is null for an unlimited result, or for an Unchecked license purchased
                // unlimited. Upgrade types are capped at PurchasedCount, so newCount 12 with
                // PurchasedCount 10 stores 10.
                if (countInfinite || (validationResult == LicenseValidationResult.Unchecked && purchasedCountInfinite))
                {
                    glcount["Count"] = DBNull.Value;
                }
                else if(licenseType == LicenseType.Upgrade)
                {
                    glcount["Count"] = Math.Min(newCount, purchasedCount);
                }
                else
                {
                    glcount["Count"] = newCount;
                }
            }

            // only purchased license
            if (!licenseTypeDetails.NeedsBaseLicense && 
                validationContext.RelevantRestrictedToDeviceCount == 0 &&
                (options & LicenseValidationOption.ValidateFullLicense) == LicenseValidationOption.ValidateFullLicense)
            {
                // Licenses without a base and without relevant restricted devices: a Valid license
                // gets its purchased count or becomes unlimited; otherwise Count is 0, or null
                // when an Unchecked license was purchased unlimited. Runs only with the
                // ValidateFullLicense option.
                int newFullLicenseCount = 0;
                bool countInfinite = false;

                if (validationResult == LicenseValidationResult.Valid)
                {
                    countInfinite = purchasedCountInfinite;
                    newFullLicenseCount = purchasedCount;
                }

                glcount["CountInfinite"] = countInfinite;

                if (countInfinite || (validationResult == LicenseValidationResult.Unchecked && purchasedCountInfinite))
                {
                    glcount["Count"] = DBNull.Value;
                }
                else
                {
                    glcount["Count"] = newFullLicenseCount;
                }
            }

            // OEM license with device relations
            if (!licenseTypeDetails.NeedsBaseLicense &&
                validationContext.RelevantRestrictedToDeviceCount > 0 &&
                (options & LicenseValidationOption.ValidateOEMLicense) == LicenseValidationOption.ValidateOEMLicense)
            {
                #region OEM
                // Licenses with relevant restricted devices never become unlimited here. A Valid
                // limited license takes the device-adjusted count capped at PurchasedCount, and a
                // Valid unlimited one takes the plain device count only if the setting allows it.
                // Every other case stores 0.
                int newCount = 0;

                if (validationResult == LicenseValidationResult.Valid)
                {
                    if (purchasedCountInfinite)
                    {
                        // Unlimited OEM licenses count the relevant devices only if the configuration allows it.
                        if (validationContext.AllowUnlimitedForOemLicenses)
                        {
                            newCount = validationContext.RelevantRestrictedToDeviceCount;
                        }
                    }
                    else
                    {
                        newCount = validationContext.CountWithRestrictedToDevicesConsidered;
                    }
                }

                glcount["Count"] = newCount;
                glcount["CountInfinite"] = false;
                #endregion
            }

            // Uses the Count now held on the state row, whether or not a branch above changed it;
            // a null Count is passed as the fallback 0.
            RecalculateUnderlayUsages(license, ConvertHelper.ParseInt(glcount["Count"], 0));
        }

        /// <summary>
        /// Adds bits with OR and writes the row only when at least one bit is missing. Example:
        /// stored 5 (0101) with details 2 (0010) becomes 7 (0111); details None never writes.
        /// </summary>
        private static void UpdateLicenseValidationDetails(DataRow license, LicenseValidationDetails details)
        {
            int details1 = ConvertHelper.ParseInt(license["ValidationDetails"], 0);

            if ((details1 & (int)details) != (int)details)
                license["ValidationDetails"] = details1 | (int)details;
        }

        /// <summary>
        /// Clears the bits with XOR only when all of them are set, so the XOR cannot turn a clear
        /// bit on. Example: excluding 2 from stored 7 (0111) gives 5 (0101), and excluding 2 from 5
        /// writes nothing.
        /// </summary>
        private static void ExcludeLicenseValidationDetails(DataRow license, LicenseValidationDetails details)
        {
            int license_ValidationDetails = ConvertHelper.ParseInt(license["ValidationDetails"], 0);
            if ((license_ValidationDetails & (int)details) == (int)details)
                license["ValidationDetails"] = license_ValidationDetails ^ (int)details;
        }

        /// <summary>
        /// Distributes currentCount over association rows that name this license as their base, in
        /// load order, writing each changed [Count] directly through an update command. A row's
        /// usage never exceeds its OrderedCount or the count still left, and when raised it is also
        /// capped at the using license's PurchasedCount.
        /// </summary>
        private static void RecalculateUnderlayUsages(SPSObject license, int currentCount)
        {
            int decreasingCount = currentCount;

            FragmentRequestBase fauls = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.None, @"ID, [Count], Factor, AssignedCount, OrderedCount,             
					T(SPSAssetClassLicense).ID AS LicenseID,                    
					T(SPSAssetClassLicense).PurchasedCount AS LicensePurchasedCount, 
					T(SPSAssetClassLicense).PurchasedCountInfinite AS LicensePurchasedCountInfinite, 
					T(SPSAssetClassLicenseState).[Count] AS LicenseCount");
            fauls.Where = $"BaseLicense = '{license["SPSAssetClassLicense"]["ID"]}'";
            fauls.SuppressSecurityColumns = true;
            fauls.SuppressTypeIDHelperColumn = true;
            fauls.Load();

            DataTable tableUnderLayLicenses = fauls.DataSet.Tables["SPSAssetClassLicenseBaseLicense"];

            foreach (DataRow dr in tableUnderLayLicenses.Rows)
            {
                int currentUsageCount = ConvertHelper.ParseInt(dr["Count"], 0);
                int licenseCount = ConvertHelper.ParseInt(dr["LicensePurchasedCount"], 0);
                int orderedCount = ConvertHelper.ParseInt(dr["OrderedCount"], 0);

                // Once the count is used up, remaining rows are skipped unchanged; rows with no
                // ordered count never consume any.
                if (decreasingCount <= 0 || orderedCount <= 0)
                    continue;

                // Example: with currentCount 10, a row ordering 4 with usage 0 and PurchasedCount
                // 5 gets 4, leaving 6. The next row, ordering 8 with PurchasedCount 3, gets 3 and
                // leaves 3.
                int newUsagsCount = orderedCount < decreasingCount ? orderedCount : decreasingCount;

                if (currentUsageCount != newUsagsCount)
                {
                    // Lowering always takes the target value; raising is capped at the using
                    // license's PurchasedCount.
                    if (currentUsageCount > newUsagsCount)
                        currentUsageCount = newUsagsCount;

                    if (currentUsageCount < newUsagsCount)
                    {
                        if (licenseCount <= newUsagsCount)
                            currentUsageCount = licenseCount;

                        if (licenseCount > newUsagsCount)
                            currentUsageCount = newUsagsCount;
                    }

                    UpdateQueryCommand command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense"),
                                "[Count]", string.Format("{0} as [Count]", currentUsageCount),
                                string.Format("ID = '{0}'", dr["ID"]));

                    DataLayerHelper.ExecuteCommand(command);
                }
                // Whatever the row now holds is subtracted, including rows left unchanged.
                decreasingCount -= currentUsageCount;
            }
        }

        /// <summary>
        /// Returns true as soon as any row has an Invalid ValidationResult; returns false for an
        /// empty collection.
        /// </summary>
        private static bool ExistInvalidLicenses(DataRowCollection licenses)
        {
            foreach (DataRow dr in licenses)
            {
                LicenseValidationResult baseLicenseValidationResult = (LicenseValidationResult)ConvertHelper.ParseInt(dr["ValidationResult"]);
                if (baseLicenseValidationResult == LicenseValidationResult.Invalid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as any row has a NotCalculated ValidationResult; returns false for
        /// an empty collection.
        /// </summary>
        private static bool ExistNotCalculatedLicenses(DataRowCollection licenses)
        {
            foreach (DataRow dr in licenses)
            {
                LicenseValidationResult baseLicenseValidationResult = (LicenseValidationResult)ConvertHelper.ParseInt(dr["ValidationResult"]);
                if (baseLicenseValidationResult == LicenseValidationResult.NotCalculated)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts rows whose base is unlimited by current state or allows upgrade to unlimited; for
        /// an Unchecked base, only its PurchasedCountInfinite decides. Rows with any other result,
        /// including Invalid, are counted by the first rule.
        /// </summary>
        private static int GetBaseUnlimitedLicenseCount(DataRowCollection licenses)
        {
            int result = 0;

            foreach (DataRow dr in licenses)
            {
                LicenseValidationResult baseLicenseValidationResult = (LicenseValidationResult)ConvertHelper.ParseInt(dr["ValidationResult"]);

                bool baseLicenseCountInfinite = ConvertHelper.ParseBool(dr["CountInfinite"]) || ConvertHelper.ParseBool(dr["AllowUpgradeToUnlimited"]);

                if (baseLicenseValidationResult == LicenseValidationResult.Unchecked)
                {
                    baseLicenseCountInfinite = ConvertHelper.ParseBool(dr["PurchasedCountInfinite"]);
                }

                if (baseLicenseCountInfinite)
                    result++;
            }

            return result;
        }

        /// <summary>
        /// Sums the factor-weighted associated counts of limited Valid or Unchecked bases and
        /// floors the total. Example: a Valid base with Count 5 and AssocCount 8 at Factor 1.5 adds
        /// 7.5, and an Unchecked base with AssocCount 3 at Factor 1 adds 3, giving 10.
        /// </summary>
        private static int GetBaseAssociatedLicenseCount(DataRowCollection licenses)
        {
            decimal result = decimal.Zero;

            foreach (DataRow dr in licenses)
            {
                LicenseValidationResult baseLicenseValidationResult = (LicenseValidationResult)ConvertHelper.ParseInt(dr["ValidationResult"], 0);

                bool baseLicenseCountInfinite = ConvertHelper.ParseBool(dr["CountInfinite"]) || ConvertHelper.ParseBool(dr["AllowUpgradeToUnlimited"]);
                decimal factor = ConvertHelper.ParseDecimal(dr["Factor"], decimal.One);

                if (baseLicenseValidationResult == LicenseValidationResult.Unchecked)
                {
                    baseLicenseCountInfinite = ConvertHelper.ParseBool(dr["PurchasedCountInfinite"]);
                }

                if (baseLicenseCountInfinite)
                    continue;

                int baseLicenseCount = ConvertHelper.ParseInt(dr["Count"], 0);
                decimal baseLicenseAssociatedCount = ConvertHelper.ParseDecimal(dr["AssocCount"], decimal.Zero);

                // Only a Valid base caps the association at its current Count; an Unchecked base
                // keeps its full AssocCount.
                if (baseLicenseValidationResult == LicenseValidationResult.Valid)
                    if (baseLicenseCount < baseLicenseAssociatedCount)
                        baseLicenseAssociatedCount = baseLicenseCount;

                baseLicenseAssociatedCount = baseLicenseAssociatedCount * factor;

                if (baseLicenseValidationResult == LicenseValidationResult.Valid || baseLicenseValidationResult == LicenseValidationResult.Unchecked)
                    result += baseLicenseAssociatedCount;
            }

            return (int)Math.Floor(result);
        }

        /// <summary>
        /// Builds the counts used by the OEM check and the count calculation. Without restricted
        /// devices, the relevant count is 0 and the considered count is PurchasedCount.
        /// </summary>
        private static LicenseValidationContext GetLicenseValidationContext(SPSObject license)
        {
            DataRow glicense = license["SPSAssetClassLicense"];
            bool purchasedCountInfinite = ConvertHelper.ParseBool(glicense["PurchasedCountInfinite"], false);
            int purchasedCount = ConvertHelper.ParseInt(glicense["PurchasedCount"], 0);

            IEnumerable<Guid> deviceIds = license.Related["SPSAssetClassLicense", "RestrictedOnDevices"].GetRef().Cast<Guid>();
            bool allowUnlimitedForOemLicenses = ConvertHelper.ParseBool(talnerex.SPS.Config.Provider.Settings["talnerex.LicenseManager-allowUnlimitedForOEMLicenses"], false);

            int countRelevantRestrictedToDevices = 0;
            int countWithRestrictedToDevicesConsidered = purchasedCount;

            if (deviceIds.Any())
            {
                LicenseType licenseType = (LicenseType)ConvertHelper.ParseInt(glicense["Type"]);
                // Devices count only when their state is in the configured compliance-relevant
                // list. For Oem type licenses they must also have no Host and either a role not
                // depending on power status or an active power state.
                ReadOnlyCollection<int> deviceRelevantComplianceStatues = GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses;

                FragmentRequestBase fbl = new FragmentRequestBase(DataSchemaHelper.LCMDemandEntityClassBaseId, ColumnSelectOption.None, @"COUNT(base.*) AS Result");
                fbl.AllowDistinct = true;
                fbl.SuppressSecurityColumns = true;
                fbl.SuppressTypeIDHelperColumn = true;
                string whereClause = DataLayerHelper.BuildInCondition("ID", deviceIds) +
                                     " AND T(SPSCommonClassBase).State IN " + deviceRelevantComplianceStatues.InList();
                
                if (licenseType == LicenseType.Oem)
                    whereClause += " AND T(SPSComputerClassBase)[Host IS NULL AND (ISNULL(ComputerRole.DependsOnPowerStatus, 0) = 0 OR ISNULL(PowerState.Active, 0) = 1)]";

                fbl.Where = whereClause;
                fbl.Load();
                DataRowCollection rows = fbl.DataSet.Tables[0].Rows;

                // Reads the single row of the COUNT result.
                countRelevantRestrictedToDevices = ConvertHelper.ParseInt(rows[0]["Result"], 0);

                Guid licenseModelID = ConvertHelper.ParseGuid(glicense["LicenseModel"], Guid.Empty);
                // The license model's CountExpression serves as a per-device multiplier when it
                // parses as an integer, with "1" as fallback. Example: 4 relevant devices with
                // CountExpression 2 give 8, capped to a PurchasedCount of 5 for a limited license.
                // A non-integer expression leaves the considered count at PurchasedCount.
                string licenseModelCountExpression = ConvertHelper.ParseString(talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue(DataSchemaHelper.LCMLicenseModelClassBaseId, licenseModelID, "CountExpression"), "1");
                int multiplicator;
                if (int.TryParse(licenseModelCountExpression, out multiplicator))
                {
                    countWithRestrictedToDevicesConsidered = countRelevantRestrictedToDevices * multiplicator;

                    if (!purchasedCountInfinite && countWithRestrictedToDevicesConsidered > purchasedCount)
                    {
                        countWithRestrictedToDevicesConsidered = purchasedCount;
                    }
                }
            }

            LicenseValidationContext validationContext = new LicenseValidationContext(allowUnlimitedForOemLicenses, countRelevantRestrictedToDevices, countWithRestrictedToDevicesConsidered);
            return validationContext;
        }

        #endregion

    }
}
