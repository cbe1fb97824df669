/*
 * Extends ShoppingCartItemInfo with ordering flags, the service name, a parent item id and a
 * position in a combined service. Each property is a plain get and set over its own field, with no
 * checks.
 */
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.UI.Components
{
    public class ShoppingCartItem : ShoppingCartItemInfo
    {
        private bool _createMultipleBookings;
        public bool CreateMultipleBookings
        {
            get { return _createMultipleBookings; }
            set { _createMultipleBookings = value; }
        }

        private bool _allowIdenticalInstances;
        public bool AllowIdenticalInstances
        {
            get { return _allowIdenticalInstances; }
            set { _allowIdenticalInstances = value; }
        }

        private bool _isAdditionalService;
        public bool IsAdditionalService
        {
            get { return _isAdditionalService; }
            set { _isAdditionalService = value; }
        }

        private string _serviceName;
        public string ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        private int _positionInCombinedService;
        public int PositionInCombinedService
        {
            get { return _positionInCombinedService; }
            set { _positionInCombinedService = value; }
        }

        private Guid _parentItemId;
        public Guid ParentItemId
        {
            get { return _parentItemId; }
            set { _parentItemId = value; }
        }

        private bool _skipCustomForm;
        public bool SkipCustomForm
        {
            get { return _skipCustomForm; }
            set { _skipCustomForm = value; }
        }

        /// <summary>
        /// Only the service id goes to the base constructor, so the added fields keep their
        /// defaults: false for the flags, null for the name, 0 for the position and Guid.Empty for
        /// the parent id.
        /// </summary>
        public ShoppingCartItem(Guid serviceId) : base(serviceId)
        {
        }
    }
}
