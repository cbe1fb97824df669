/*
 * Extends ServiceInfo with per-selection details: pricing overrides, a calculation, a quantity,
 * payment text, and target and custom form Guids. Each detail is stored in a private field behind
 * a plain property. Clone builds a new instance, copies the base state through Initialize and ID,
 * then copies each extra field directly.
 */
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.Wizards
{
    [Serializable]
    public class ServiceInfoDetail : ServiceInfo, ICloneable
    {
        public decimal SetAdditionalCharge {
            get { return _setAdditionalCharge; }
            set { _setAdditionalCharge = value; }
        }

        public ServicePriceType SetPriceType {
            get { return _setPriceType; }
            set { _setPriceType = value; }
        }

        public CalculationInfo Calculation {
            // The getter never returns null: a missing or null-assigned value is replaced by a new
            // CalculationInfo, which is stored and kept.
            get { return _calculation ?? (_calculation = new CalculationInfo()); }
            set { _calculation = value; }
        }

        public bool AdditionalServiceRequired {
            get { return _additionalServiceRequired; }
            set { _additionalServiceRequired = value; }
        }
        public Guid CustomFormID
        {
            get { return _customFormId; }
            set { _customFormId = value; }
        }

        public Guid TargetID
        {
            get {return _targetId; }
            set { _targetId = value; }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public string Payment
        {
            get { return _payment; }
            set { _payment = value; }
        }

        /// <summary>
        /// The copy shares this object's CalculationInfo reference, so edits to one calculation
        /// show in both. When the field is still null, the copy starts with null and creates its
        /// own instance on first read.
        /// </summary>
        public object Clone() {
            var newInfoDetailObj = new ServiceInfoDetail();
            newInfoDetailObj.Initialize(this);
            newInfoDetailObj._additionalServiceRequired = _additionalServiceRequired;
            newInfoDetailObj._calculation = _calculation;
            newInfoDetailObj.CustomFormID = _customFormId;
            newInfoDetailObj.ID = ID;
            newInfoDetailObj.Payment = _payment;
            newInfoDetailObj.Quantity = _quantity;
            newInfoDetailObj.TargetID = _targetId;
            newInfoDetailObj.SetPriceType = _setPriceType;
            newInfoDetailObj.SetAdditionalCharge = _setAdditionalCharge;
            return newInfoDetailObj;
        }


        /// <summary>
        /// Target and form IDs default to Guid.Empty, quantity defaults to 0, and payment defaults
        /// to null.
        /// </summary>
        private Guid _targetId = Guid.Empty;
        private Guid _customFormId = Guid.Empty;
        private int _quantity;
        private string _payment = null;
        private CalculationInfo _calculation = null;
        private bool _additionalServiceRequired;
        private ServicePriceType _setPriceType;
        private decimal _setAdditionalCharge;
    }
}
