using System;
using talnerex.SPS.DataLayer.Schema;
using Valnonex.Contracts.Platform.Data;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// Class inspired by Valnonex.DataLayer.Provider.DataProviderSchemaReader
	/// All methods return data as described in Valnonex.DataLayer.Provider.DataProviderSchemaReader
	/// except names are not cached in here
	/// </summary>
	public class SchemaReaderProvider : ISchemaReaderProvider
	{
		/// <summary>
		/// Get the id of the class for the given name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Guid ClassGetIdFromName(string name)
		{
			return SPSDataEngineSchemaReader.ClassGetIDFromName(name);
		}

		/// <summary>
		/// Get the name of the class for the given name.
		/// Get the name of the class for the given name from the cache.
		/// For I18N support lookup localized names first.
		///
		/// with schemachange 0002170: The GUID is any more unique
		/// </summary>
		/// <param name="classId"></param>
		/// <returns>
		/// If the name is localized for the current user the localized name will be returned.
		/// If the class doesn't contain the name a exception will be throw.
		/// </returns>
		public string ClassGetDisplayNameFromId(Guid classId)
		{
			string localizedClassName = SPSDataEngineSchemaReader.ClassGetCultureInfo(classId);

			// Falls back to the schema name when no localized name exists.
			return string.IsNullOrEmpty(localizedClassName)
				? SPSDataEngineSchemaReader.ClassGetNameFromID(classId)
				: localizedClassName;
		}

		/// <summary>
		/// Does a type with this name exist.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool TypeExists(string name)
		{
			return SPSDataEngineSchemaReader.TypeExists(name);
		}

		/// <summary>
		/// Get the class meta info.
		/// Get the object class class info for an object class.
		/// </summary>
		/// <param name="tableName">examples:
		/// 	tables \ &lt;type&gt;
		/// 	pickups \ &lt;pickup name&gt; eg pickups \ ObjType___OS
		///                         eg pickups \ ModelValue___OS
		/// 	core \ &lt;table name&gt; eg core \ LicenseData
		/// 	objects \ &lt;pickup name&gt; eg objects \ LicenseData___Sum
		/// 	docs \ &lt;pickup name&gt; eg docs \ Report
		/// 	byclass \ &lt;object class id&gt; eg byclass \ {ac7a69ab-b51a-411a-89c6-3050b2b9c227}
		/// </param>
		/// <param name="metaInfo"></param>
		public string GetMetaInfo(string tableName, string metaInfo)
		{
			return SPSDataEngineSchemaReader.ClassGetMetaInfo(tableName, metaInfo);
		}

		/// <summary>
		/// Get the id of the type for the given name.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Guid TypeGetIdFromName(string name)
		{
			return SPSDataEngineSchemaReader.TypeGetIDFromName(name);
		}

		/// <summary>
		/// Get the name of the type for the given name.
		/// Get the name of the type for the given name from the cache.
		/// For I18N support lookup localized names first.
		///
		/// with schemachange 0002170: The GUID is any more unique
		/// </summary>
		/// <param name="typeId"></param>
		/// <returns>
		/// If the name is localized for the current user the localized name will be returned.
		/// If the type doesn't contain the name a exception will be throw.
		/// </returns>
		public string TypeGetDisplayNameFromId(Guid typeId)
		{
			string localizedTypeName = SPSDataEngineSchemaReader.TypeGetCultureInfo(typeId);

			return string.IsNullOrEmpty(localizedTypeName)
				? SPSDataEngineSchemaReader.TypeGetNameFromID(typeId)
				: localizedTypeName;
		}

		/// <summary>
		/// Does a class with this name exist.
		/// </summary>
		/// <param name="className"></param>
		/// <returns></returns>
		public bool IsPickup(string className)
		{
			if (SPSDataEngineSchemaReader.ClassExists(className))
			{
				return SPSDataEngineSchemaReader.ClassType(className) == ObjectClassType.PickupValueClass;
			}

			return false;
		}

		/// <summary>
		/// Gets the synonym for a type, that is a simpleCi.
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		/// <exception cref="SPSDataEngineException">When the type was not found.</exception>
		public string GetSimpleTypeBaseDataDefinition(string typeName)
		{
			var type = SPSDataEngineSchemaReader.ObjectTypes[typeName];
			// Returns null for an unknown type, a type that is not a simple CI, or one without a
			// base data definition.
			return type != null && type.IsSimpleCi ? type.BaseDataDefinition?.Name : null;
		}
	}
}
