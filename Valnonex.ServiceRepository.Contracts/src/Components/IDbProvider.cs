using System;
using System.Data;
using Valnonex.Contracts.Platform.Schema.DataContracts;

namespace Valnonex.ServiceRepository.Contracts.Components
{
	/// <summary>
	/// A single fragment of a stored object. The string indexer reads and writes columns of the
	/// fragment's own table.
	/// </summary>
	public interface IDbFragment
	{
		Guid ID { get; }

		/// <summary>
		/// Writes changes made through the indexer back to the store.
		/// </summary>
		void Update();

		/// <summary>
		/// column in Current Table of fragment
		/// </summary>
		object this[string attrib] { get; set; }

		void ClearRelation(string relationName);

		/// <summary>
		/// Relation edits take the relation name and the IDs of the related fragments.
		/// </summary>
		void RemoveObjectReferences(string relationName, System.Collections.Generic.IEnumerable<Guid> relatedFragmentIds);

		void AddObjectReferences(string relationName, System.Collections.Generic.IEnumerable<Guid> relatedFragmentIds);

		Guid[] GetObjectReferences(string relationName);

		/// <summary>
		/// Attaches this fragment to its owning object.
		/// </summary>
		void AddToObject();
	}

	/// <summary>
	/// Represent object that consist of one or multiple fragments of SPS
	/// </summary>
	public interface IDbObject
	{
		Guid ID { get; }

		void Update();

		/// <summary>
		/// Object from NativeLayer of SPS
		/// </summary>
		object NativeObject { get; }

		/// <summary>
		/// first fragment of class with needed index
		/// </summary>
		/// <param name="attrib">class name</param>
		/// <param name="index">fragment index</param>
		IDbFragment this[string attrib, int index = 0] { get; }

		/// <summary>
		/// Return fragment by class name and id
		/// </summary>
		/// <param name="attrib">class name</param>
		/// <param name="id">fragment id</param>
		IDbFragment this[string attrib, Guid id] { get; }

		/// <summary>
		/// The result is the valid upper bound for the integer index of the fragment indexer.
		/// </summary>
		int GetFragmentCount(string dataDefinition);

		void DeleteFragment(string dataDefinition, Guid fragmentId);

		/// <summary>
		/// Adds a new fragment of the given data definition to this object.
		/// </summary>
		IDbFragment CreateFragment(string dataDefinition);
	}

	/// <summary>
	/// Data access to the object store. The where, columns and sort arguments are passed as
	/// expression strings.
	/// </summary>
	public interface IDbProvider
	{
		/// <summary>
		/// Passing no where expression leaves the default of null.
		/// </summary>
		DataTable GetData(string tableName, string columns, string whereExpression = null);
		DataSet GetDataAndLocalization(string tableName, string columns, string whereExpression = null);
		void Delete(Guid typeId, Guid objectId);
		void Delete(string table, string whereExpression);
		Guid ClassGetIdFromName(string name);
		Guid TypeGetIdFromName(string name);
		object GetValue(Guid typeId, Guid objectId, string column, string where = null);
		void Update(Guid classId, string columns, string sourceColumns, string where);
		void Update(string tableName, string columns, string sourceColumns, string where);
		object[] GetValues(Guid typeId, Guid objectId, ColumnInfo column, string where);
		object GetClassValue(Guid classId, Guid fragmentId, string column);
		string GetMetaInfo(string tableName, string metaInfo);
		string TypeGetMetaInfo(Guid id, string metaInfoName);

		/// <summary>
		/// Creates fragment by class identifier and fragment id (creates if not exists)
		/// </summary>
		IDbFragment CreateFragment(Guid classId, Guid fragmentId);

		/// <summary>
		/// Creates fragment by class name and fragment id (creates if not exists)
		/// </summary>
		IDbFragment CreateFragment(string className, Guid fragmentId);

		/// <summary>
		/// Get fragment by class identifier and fragment id
		/// </summary>
		IDbFragment GetSpsFragment(Guid classId, Guid fragmentId);

		/// <summary>
		/// Get fragment by class name and fragment id
		/// </summary>
		IDbFragment GetSpsFragment(string className, Guid fragmentId);

		/// <summary>
		/// Kept separate from GetSpsFragment so that callers who will change the fragment say so
		/// explicitly.
		/// </summary>
		IDbFragment GetSpsFragmentForUpdate(Guid classId, Guid fragmentId);
		IDbFragment GetSpsFragmentForUpdate(string className, Guid fragmentId);

		/// <summary>
		/// Get SPS object by identifier (use only in cases when is known identifier of first fragment)
		/// </summary>
		IDbObject GetSpsObject(Guid typeId, Guid objectId);

		/// <summary>
		/// Get SPS object by identifier (use only in cases when is known identifier of first fragment)
		/// </summary>
		IDbObject GetSpsObject(string typeName, Guid objectId);

		/// <summary>
		/// The update variants are the ones to use when the returned object will be changed and
		/// saved.
		/// </summary>
		IDbObject GetSpsObjectForUpdate(Guid typeId, Guid objectId);
		IDbObject GetSpsObjectForUpdate(string typeName, Guid objectId);

		/// <summary>
		/// Use the scope in a using block. Complete is the only member that signals success, and
		/// Dispose ends the scope.
		/// </summary>
		IDbTransactionScope GetTransactionScope();
		IDbTransactionScope GetTransactionScope(bool disableHistory, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);

		/// <summary>
		/// Dispose the returned value to end the system data context, ideally in a using block.
		/// </summary>
		IDisposable SetSystemDataContext();

		/// <summary>
		/// The overload without an ID leaves the choice of object ID to the implementation.
		/// </summary>
		IDbObject CreateSpsObject(string typeName);

		IDbObject CreateSpsObject(string typeName, Guid objectId);

		DataTable GetPickupDataTable(string tableName, string where = null, string sort = null);

		SchemaDataDefinition GetSchemaDataDefinition(string className);
	}
}
