/*
 * Exposes reads and updates of pickup data through IPickupDataService and IPickupUpdateService by
 * forwarding each call unchanged to the PickupBroker singleton. The service holds no state beyond
 * the broker reference.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;

namespace talnerex.SPS.DataLayer.Pickup
{
    public class PickupDataService : IPickupDataService, IPickupUpdateService
    {
        /// <summary>
        /// Captured once when the service is constructed, and every member below uses this
        /// reference.
        /// </summary>
        private readonly PickupBroker _broker = PickupBroker.Instance;

        #region IPickupDataService Member

        public DataTable GetPickupDataTable(String pickupName)
        {
            return _broker.GetPickupDataTable(pickupName);
        }

        /// <summary>
        /// The where and sort strings go to the broker without any check here.
        /// </summary>
        public DataTable GetPickupDataTable(String pickupName, String where, String sort)
        {
            return _broker.GetPickupDataTable(pickupName, where, sort);
        }

        public DataTable GetPickupAllDataTable(String pickupName)
        {
            return _broker.GetPickupAllDataTable(pickupName);
        }

        public DataTable GetPickupHiddenDataTable(String pickupName)
        {
            return _broker.GetPickupHiddenDataTable(pickupName);
        }

        #endregion

        #region IPickupUpdateService Member

        public DataSet GetPickupDataForUpdate(string pickupName)
        {
            return _broker.GetPickupDataForUpdate(pickupName);
        }

        public void UpdatePickupDataForTable(string pickupName, DataSet pickupDataSet)
        {
            _broker.UpdatePickupDataForTable(pickupName, pickupDataSet);
        }

        public void ReloadPickupTable(string pickupName)
        {
            _broker.ReloadPickupTable(pickupName);
        }

        #endregion

        /// <summary>
        /// These two members sit outside both interface regions and work on a whole DataSet rather
        /// than on one named pickup.
        /// </summary>
        public void UpdatePickupDataSet(DataSet dataset)
        {
            _broker.UpdatePickupDataSet(dataset);
        }

        public DataSet GetPickupDataSet()
        {
            return _broker.GetPickupDataSet();
        }
    }
}
