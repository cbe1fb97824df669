using System;
using System.Collections.Generic;
using System.Data;

using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// A loaded object whose data is held as one DataSet, with one table per class and one row per
    /// fragment.
    /// </summary>
    public interface ISPSObject: ISPSDataRelationBase
    {
        DataRow this[string className] { get; }

        DataSet ObjectDataSet { get; }
        Guid ID { get; }
        bool IsNew { get; }
        bool IsEmpty { get; }

        DataTable TypeClassTable { get; }
        IEnumerable<DataTable> LanguageTable { get; }

        /// <summary>
        /// Adds parameter newFragment to tablename className. TableName is not allowed to be the key- or language table
        /// </summary>
        /// <param name="className">Name of table</param>
        /// <param name="newFragment">Datarow of the fragment to add</param>
        void AddFragment(string className, DataRow newFragment);

        /// <summary>
        /// Creates Fragment with parameter className as tablename und a default guid.
        /// </summary>
        /// <param name="className"></param>
        /// <returns>New Datarow</returns>
        DataRow CreateFragment(string className);

        /// <summary>
        /// Creates Fragment with parameter className as tablename and a special guid.
        /// </summary>
        /// <param name="className">Tablenamen</param>
        /// <param name="fragmentID">Guid of the new fragment</param>
        /// <returns>New Datarow</returns>
        DataRow CreateFragment(string className, Guid fragmentID);

        /// <summary>
        /// Gets the fragment with the given index
        /// </summary>
        DataRow this[string className, int fragmentIdx] { get; }

        /// <summary>
        /// Gets the fragment with the given ID in the named class table.
        /// </summary>
        DataRow this[string className, Guid fragmentID] { get; }

        /// <summary>
        /// Gets the ConfigurationItem of specific ID.
        /// </summary>
        IConfigurationItem ConfigurationItem { get; }

        /// <summary>
        /// Writes pending changes, including deletions, to the database.
        /// </summary>
        void Update();

        /// <summary>
        /// Duplicates the Object.
        /// </summary>
        /// <param name="isNew">New relation used to get the type of DataSet.</param>
        /// <returns>Object</returns>
        ISPSObject CreateCopy(bool isNew = false);
    }
}
