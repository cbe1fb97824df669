/*
 * Holds the per-object State and Reason columns of a state data definition. SpsObjectStateStore
 * reads them through a fragment request and writes them through an update command. A write also
 * stamps SourceProcess with the process id, the column ObjectActivationDescriptor filters on to
 * find what a process touched.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace Valnonex.WorkProcess.Core.StateManager
{
	/// <summary>
	/// Reads and writes the State and Reason columns of an object's state data definition.
	/// </summary>
	public interface IObjectStateStore
	{
		/// <summary>Null when the object has no state row.</summary>
		ObjectStateInfo<int, int> Read(string dataDefinition, Guid objectId);

		/// <summary>
		/// processId goes into SourceProcess; callers without a process pass Guid.Empty.
		/// </summary>
		void Write(string dataDefinition, Guid objectId, int state, int reason, Guid processId);
	}

	/// <summary>
	/// State store on the SPS data layer.
	/// </summary>
	public class SpsObjectStateStore : IObjectStateStore
	{
		public ObjectStateInfo<int, int> Read(string dataDefinition, Guid objectId)
		{
			FragmentRequestBase request = new FragmentRequestBase(dataDefinition, ColumnSelectOption.Basic, "State, Reason");
			request.SuppressSecurityColumns = true;
			request.Where = "[Expression-ObjectID] = @ObjectId";
			request.AsqlParameters.Add("@ObjectId", objectId);
			request.Load();
			DataTable table = request.DataSet.Tables[request.SelectTableName];
			// A missing row and a row with a null State both read as "no state", which
			// StateManager treats as an object outside state handling.
			if (table.Rows.Count == 0 || table.Rows[0]["State"] == DBNull.Value)
			{
				return null;
			}
			// Only the first row is used if the filter matches more than one.
			DataRow row = table.Rows[0];
			// A null Reason reads as 0, so a stored state always comes back with a reason.
			return new ObjectStateInfo<int, int>(Convert.ToInt32(row["State"]), row["Reason"] == DBNull.Value ? 0 : Convert.ToInt32(row["Reason"]));
		}

		public void Write(string dataDefinition, Guid objectId, int state, int reason, Guid processId)
		{
			// The class id is looked up from the definition name, and the update is keyed on the
			// object id alone.
			UpdateQueryCommand command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName(dataDefinition),
				"State, Reason, SourceProcess", "@State AS State, @Reason AS Reason, @ProcessId AS SourceProcess", "[Expression-ObjectID] = @ObjectId");
			command.AsqlParameters.Add("@State", state);
			command.AsqlParameters.Add("@Reason", reason);
			command.AsqlParameters.Add("@ProcessId", processId);
			command.AsqlParameters.Add("@ObjectId", objectId);
			command.Execute();
		}
	}
}
