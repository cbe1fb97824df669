/*
 * Reads the schema's CustomVersionDate from the database or from a loaded data set and formats
 * both the same fixed-width way, so the two strings compare equal and sort in time order.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema.Internal.Factory;

internal static class SchemaVersionLoader
{
    /// <summary>
    /// Gets the CustomVersionDate from the SchemaVersion table as a sortable and lexicographically comparable string.
    /// </summary>
    public static string GetVersion(SPSDataEngine engine)
    {
        using var conn = engine.GetConnection(null);
        conn.Open();
        var cmd = conn.CreateCommand();
        // ExecuteScalar returns only the first row's value.
        cmd.CommandText = "select CustomVersionDate from dbo.schemaversion";
        var date = (DateTime)cmd.ExecuteScalar()!;
        return date.ToString("yyyyMMddTHHmmssfff");
    }

    public static string GetVersion(SchemaDataSet dataSet)
    {
        return ((DateTime)dataSet.DataSet.Tables["SchemaVersion"].Rows[0]["CustomVersionDate"])
                .ToString("yyyyMMddTHHmmssfff");
    }
}
