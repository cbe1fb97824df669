using System.Data;

namespace talnerex.SPS.DataLayer.Pickup
{
    /// <summary>
    /// Reads the values of pickup lists.
    /// </summary>
    public interface IPickupDataService
    {
        DataTable GetPickupDataTable(string pickupName);
        DataTable GetPickupDataTable(string pickupName, string where, string sort);
        DataTable GetPickupAllDataTable(string pickupName);
        DataTable GetPickupHiddenDataTable(string pickupName);
    }

    /// <summary>
    /// Edits the values of pickup lists.
    /// </summary>
    public interface IPickupUpdateService
    {
        DataSet GetPickupDataForUpdate(string pickupName);
        void UpdatePickupDataForTable(string pickupName, DataSet pickupDataSet);
        void ReloadPickupTable(string pickupName);
    }
}
