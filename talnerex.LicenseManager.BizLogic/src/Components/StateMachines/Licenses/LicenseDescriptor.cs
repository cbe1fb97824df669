/*
 * Represents one license during validation. Each descriptor wraps a license object ID, and its
 * base and update licenses are loaded lazily from the base-license association class, then turned
 * into descriptors through the context's RegisterObject. Validated, TargetState and
 * RemoveAssignments are mutable slots that callers set while validating. LicenseStateDescriptor
 * pairs a state with its reason.
 */
using System;
using System.Collections.Generic;

using talnerex.LicenseManager.BizLogic.Common.DataContracts;

using Valnonex.Common;

using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses
{
    class LicenseDescriptor
    {
        private readonly LicenseValidationContext _context;

        private readonly Guid _licenseObjId;

        /// <summary>
        /// Null until UpdateLicenses is first read. After that it holds the loaded list, so the
        /// query runs at most once per descriptor.
        /// </summary>
        List<LicenseDescriptor> _updateLicenses;

        List<LicenseDescriptor> _baseLicenses;

        bool _validated = false;

        /// <summary>
        /// Null means no target state has been assigned yet.
        /// </summary>
        LicenseStateDescriptor _targetState = null;

        bool _removeAssignments = false;

        public LicenseDescriptor(LicenseValidationContext context, Guid licenseObjId)
        {
            _context = context;
            _licenseObjId = licenseObjId;
        }

        public Guid LicenseObjId
        {
            get { return _licenseObjId; }
        }

        public bool Validated
        {
            get { return _validated; }
            set { _validated = value; }
        }

        public List<LicenseDescriptor> UpdateLicenses
        {
            get
            {
                // A query with no rows yields an empty list rather than null, so that result is
                // cached too and not reloaded.
                if (_updateLicenses == null)
                    _updateLicenses = GetUpdateLicenses(Context, LicenseObjId);

                return _updateLicenses;
            }
        }

        public List<LicenseDescriptor> BaseLicenses
        {
            get
            {
                if (_baseLicenses == null)
                    _baseLicenses = GetBaseLicenses(Context, LicenseObjId);

                return _baseLicenses;
            }
        }

        public LicenseValidationContext Context
        {
            get { return _context; }
        }

        public LicenseStateDescriptor TargetState
        {
            get { return _targetState; }
            set { _targetState = value; }
        }

        public bool RemoveAssignments
        {
            get { return _removeAssignments; }
            set { _removeAssignments = value; }
        }

        /// <summary>
        /// Loads association rows whose own object ID is this license and reads their BaseLicense
        /// column, giving the licenses this one is based on.
        /// </summary>
        private static List<LicenseDescriptor> GetBaseLicenses(LicenseValidationContext context, Guid licenseObjId)
        {
            List<LicenseDescriptor> lisences = new List<LicenseDescriptor>();

            var licenseAssociation = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense");
            var lisenceColumns = "ID, BaseLicense.[Expression-ObjectID] AS BaseLicense";
            // The license GUID is written into the filter expression as a quoted string literal.
            var exp = string.Format("[Expression-ObjectID] = '{0}'", licenseObjId);

            var lisenceData = FragmentRequestBase.SimpleLoad(licenseAssociation, lisenceColumns, exp);
            foreach (System.Data.DataRow row in lisenceData.Rows)
            {
                // A missing or unparseable value becomes Guid.Empty, and the next check skips that
                // row.
                Guid lisenceObjId = ConvertHelper.ParseGuid(row["BaseLicense"], Guid.Empty);
                if (lisenceObjId != Guid.Empty)
                {
                    lisences.Add(context.RegisterObject(lisenceObjId));
                }
            }

            return lisences;
        }

        /// <summary>
        /// Reverse of GetBaseLicenses on the same association class: it filters on BaseLicense and
        /// returns each row's own object ID. For example, a row linking license A to base B puts A
        /// in B's UpdateLicenses and B in A's BaseLicenses.
        /// </summary>
        private static List<LicenseDescriptor> GetUpdateLicenses(LicenseValidationContext context, Guid licenseObjId)
        {
            List<LicenseDescriptor> lisences = new List<LicenseDescriptor>();

            var licenseAssociation = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense");
            var lisenceColumns = "ID, [Expression-ObjectID] AS UpdateLicense";
            var exp = string.Format("BaseLicense.[Expression-ObjectID] = '{0}'", licenseObjId);

            var lisenceData = FragmentRequestBase.SimpleLoad(licenseAssociation, lisenceColumns, exp);
            foreach (System.Data.DataRow row in lisenceData.Rows)
            {
                // As in GetBaseLicenses, rows without a parseable ID are dropped instead of
                // failing the load.
                Guid lisenceObjId = ConvertHelper.ParseGuid(row["UpdateLicense"], Guid.Empty);
                if (lisenceObjId != Guid.Empty)
                {
                    lisences.Add(context.RegisterObject(lisenceObjId));
                }
            }

            return lisences;
        }
    }

    /// <summary>
    /// Mutable pair of a license state and the reason behind it, held by a descriptor as its
    /// TargetState.
    /// </summary>
    class LicenseStateDescriptor
    {
        LicenseState _state;

        LicenseStateReason _reason;

        public LicenseStateDescriptor(LicenseState state, LicenseStateReason reason)
        {
            _state = state;
            _reason = reason;
        }

        public LicenseState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public LicenseStateReason Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
    }
}
