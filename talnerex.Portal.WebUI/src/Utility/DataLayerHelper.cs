/*
 * Runs raw SQL text inside an SPSTransactionScope and returns the first table the fill produced.
 */
namespace talnerex.Portal.WebUI.Utility
{
	using System.Data;
	using System.Data.SqlClient;
	using static talnerex.SPS.Config.Provider;
	using talnerex.SPS.DataLayer.Command;
	using talnerex.SPS.DataLayer.Transaction;

	public static class DataLayerHelper
	{
		public static DataTable RunDirectSQLQuery(string sqlQuery)
		{
			var ds = new DataSet();

			var command = new SqlCommand();
			// Timeout is in seconds, 300 if the setting is absent. This SqlCommand is never
			// executed; it only carries timeout, type and text into the command the FillDataSet
			// callback sets up.
			command.CommandTimeout = Settings.GetInt("talnerex.LicenseManager.Calculation-databaseCommandTimeout", 300);
			command.CommandType = CommandType.Text;
			command.CommandText = sqlQuery;

			using (var trans = new SPSTransactionScope())
			{
				DirectDbCommand.FillDataSet(
					c => { c.CommandTimeout = command.CommandTimeout; c.CommandType = command.CommandType; c.CommandText = command.CommandText; },
					ds, null,
					-1,
					0);

				// Reached only if the fill returns without throwing.
				trans.Complete();
			}

			return ds.Tables[0];
		}
	}
}
