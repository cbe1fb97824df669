/*
 * Wraps the inherited database connection with lookups for a web UI: raw SQL queries, view state
 * stored as text in an AspNetViewState table, dialog tab and grid layout metadata, group counts,
 * and resolving a Windows account and computer to stored identifiers. Direct SqlCommand calls run
 * on base.Connection, which must already be open for ExecuteReader, ExecuteScalar and
 * ExecuteNonQuery. The fragment-request methods load through FragmentRequestList, rename the
 * loaded table and merge it into a typed dataset. The grid layout methods chain: a class id
 * resolves, through a cache and then the latest default version, to a layout id, which is mapped
 * to its latest version before the layout or its displayed columns are loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Web.UI;

using talnerex.SPS.BizLayer.Database;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;


namespace talnerex.SPS.WebUI.Components.Logic
{
	/// <summary>
	/// Summary description for DbConnect.
	/// </summary>
	public class DbConnect: DBConnection
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public DbConnect()
        {
            // nothing to do
        }

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        public override void Close()
        {
            // Close database connection ...
            base.Close();
        }

        /// <summary>
        /// Runs the given statement as it stands through a SqlDataAdapter; Fill opens and closes
        /// the connection itself if it is closed, and each result set of the statement becomes one
        /// table in the returned DataSet.
        /// </summary>
        public DataSet QueryDataSet(string sqlStatement)
        {
            SqlDataAdapter cmd = new SqlDataAdapter(sqlStatement, base.Connection);
            DataSet dataSet = new DataSet();

            cmd.Fill(dataSet);

            return dataSet;
        }

        /// <summary>
        /// Get an ASP.NET ViewState object for a given id from database.
        /// </summary>
        /// <param name="id">The id for the view state</param>
        /// <returns>The viewstate object</returns>
        public object GetAspNetViewState(Guid id)
        {
            SqlCommand cmd = new SqlCommand("SELECT Data FROM AspNetViewState WHERE ID = @ID", base.Connection);
            cmd.Parameters.AddWithValue("@ID", id);
            // ExecuteScalar returns the Data column of the first matching row, which holds the
            // LosFormatter text written by SetAspNetViewState.
            string data = (string)cmd.ExecuteScalar();

            LosFormatter formatter = new LosFormatter();
            return formatter.Deserialize(data);
        }

        /// <summary>
        /// Set an ASP.NET ViewState object for a given id
        /// </summary>
        /// <param name="id">The id for the view state</param>
        /// <param name="data">Data to set as viewstate</param>
        /// <param name="update">Update or do an insert</param>
        public void SetAspNetViewState(Guid id, object data, bool update)
        {
            // The formatter is built with MAC disabled and an empty key, matching the default
            // formatter used when the value is read back in GetAspNetViewState.
            LosFormatter formatter = new LosFormatter(false, string.Empty);
            StringWriter writer = new StringWriter();
            formatter.Serialize(writer, data);

            // Insert the data as a new item. This will fail
            // if one already exists on this ID.
            if (!update)
            {
                // Insert path: a new row keyed by the Guid, holding the serialized text.
                SqlCommand cmd = new SqlCommand("INSERT INTO AspNetViewState (ID,Data) VALUES(@ID,@Data)", base.Connection);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.Parameters.AddWithValue("@Data", writer.ToString());
                cmd.ExecuteNonQuery();
            }
            else
            {
                // Update path: rewrites Data for an existing ID; if no row has that ID, zero rows
                // are affected and nothing is stored, with no error raised.
                SqlCommand cmd = new SqlCommand("UPDATE AspNetViewState SET Data = @Data WHERE ID = @ID", 
                    base.Connection);
                cmd.Parameters.AddWithValue("@ID", id);
                cmd.Parameters.AddWithValue("@Data", writer.ToString());
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Get all object dialog tabs which are associated with a object type
        /// </summary>
        /// <param name="objectType">The object type</param>
        public ObjectDialogDataSet GetObjectDialogOfType(Guid objectType, System.Globalization.CultureInfo ci)
        {
            // Loads all columns of SPSContentClassObjectDialogTab rows whose ObjectType equals the
            // Guid in its default hyphenated form, sorted by Position ascending.
            FragmentRequestList requestDataset = new FragmentRequestList();

			string[] sortingPosition = new string[] { "Position", "ASC" };

            FragmentRequestBase queryObjectDataOptions = new FragmentRequestBase(
                "SPSContentClassObjectDialogTab",
                ColumnSelectOption.All, "");
			queryObjectDataOptions.Where = String.Format("ObjectType = '{0}'", objectType);
            queryObjectDataOptions.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sortingPosition));
            requestDataset.Add(queryObjectDataOptions);

            requestDataset.Load();

            ObjectDialogDataSet dataset = new ObjectDialogDataSet();
            // The loaded table is renamed to ObjectDialogTab before Merge so its rows land in the
            // typed dataset's table of that name instead of being added as a separate table.
            requestDataset.ListDataSet.Tables["SPSContentClassObjectDialogTab"].TableName = "ObjectDialogTab";
			dataset.Merge(requestDataset.ListDataSet);

            return dataset;        
        }


        public ObjectDialogDataSet GetObjectDialogTabs()
        {
            // Same load, rename and merge as GetObjectDialogOfType but with no filter or sort, so
            // every tab row is returned.
            FragmentRequestList requestDataset = new FragmentRequestList();

            FragmentRequestBase queryObjectDataOptions = new FragmentRequestBase(
                "SPSContentClassObjectDialogTab",
                ColumnSelectOption.All, "");

            requestDataset.Add(queryObjectDataOptions);
            requestDataset.Load();

            ObjectDialogDataSet dataset = new ObjectDialogDataSet();
            requestDataset.ListDataSet.Tables["SPSContentClassObjectDialogTab"].TableName = "ObjectDialogTab";
            dataset.Merge(requestDataset.ListDataSet);

            return dataset;        
        }


        public DataSet GetGroupByCounts(string tableName, string groupByColumn)
        {
            // Create DataAdapter object.
            SqlDataAdapter adapter = new SqlDataAdapter();

            // Define SelectCommand of DataAdapter object.
            SqlCommandBuilder builder = new SqlCommandBuilder();
            // QuoteIdentifier wraps each name in square brackets and doubles any closing bracket,
            // so a column Type and a table Items give SELECT COUNT(*), [Type] FROM [Items] GROUP
            // BY [Type].
            string quotedColumn = builder.QuoteIdentifier(groupByColumn);
            string quotedTable = builder.QuoteIdentifier(tableName);
            adapter.SelectCommand = new SqlCommand("SELECT COUNT(*), " + quotedColumn + " FROM " + quotedTable + " GROUP BY " + quotedColumn, base.Connection);

            // Define a table mapping.
            adapter.TableMappings.Add("Table", tableName);

            // Because of the table mapping, the single filled DataTable is named after tableName,
            // with one row per distinct column value and its count first; the unnamed COUNT(*)
            // column gets a generated name.
            DataSet patientData = new DataSet();

            // Fill Dataset with one DataTable

            adapter.Fill(patientData);
            return patientData;
        }

        /// <summary>
        /// Gets the object id for a given username
        /// </summary>
        public void GetSpsObjectIDOfWindowsIdentity(string domain, string account, string computerFullQualifiedDNSName, ref Guid userObjectID, ref Guid userFragmentID, ref Guid computerObjectID, ref Guid computerFragmentID, ref string[] roles)
        {
            // prepare the guids
            userFragmentID = Guid.Empty;
            // All four ids start as Guid.Empty, so a caller can test for Empty to detect an
            // unmatched user or computer; roles is not reset here and keeps the caller's value
            // when no user matches.
            userObjectID = Guid.Empty;

            computerObjectID = Guid.Empty;
            computerFragmentID = Guid.Empty;

            #region Find the user account
            {
                // A user matches when the account equals either AccountName or NBAccountName and
                // the domain equals either DomainName or NBDomainName on the joined AD account
                // record.
                string sqlExpression = @"SELECT ucb.ID, ucb.UsedInTypeSpsUserType
FROM SpsUserClassBase ucb
	INNER JOIN SpsAccountClassBase acb ON acb.[Owner] = ucb.[ID]
	INNER JOIN SpsAccountClassAD acad ON acad.UsedInTypeSpsAccountTypeAD = acb.UsedInTypeSpsAccountTypeAD
WHERE (acb.[AccountName] = @Account OR acad.[NBAccountName] = @Account) AND
	(acad.[DomainName] = @Domain OR acad.[NBDomainName] = @Domain)";

                SqlCommand command = new SqlCommand(sqlExpression, base.Connection);

                command.Parameters.AddWithValue("@Account", account);
                command.Parameters.AddWithValue("@Domain", domain);

                // Without multiple active result sets, this reader must be closed before the role
                // query can run on the same connection.
                SqlDataReader userReader = command.ExecuteReader();

                if (userReader.Read())
                {
                    // Column 0, the user row's ID, goes to userFragmentID, and column 1,
                    // UsedInTypeSpsUserType, goes to userObjectID.
                    userFragmentID = userReader.GetGuid(0);
                    userObjectID = userReader.GetGuid(1);
                }

                // A second row means the account and domain are ambiguous, so the method stops
                // with an exception rather than picking one.
                if (userReader.Read())
                    throw new Exception("There are more than one accounts matching the credentials.");

                userReader.Close();
            }
            #endregion

            #region Find the user role
            // Roles are looked up only for a found user; otherwise roles is left as the caller
            // passed it.
            if (userFragmentID != Guid.Empty)
            {
                // Each relation row whose MemberOf is the user's fragment id contributes its
                // Members value as one role id.
                string sqlExpression = @"SELECT Members As RoleID
FROM [SchemaRelation-SPSSecurityClassRole2SPSUserClassBase]
WHERE MemberOf = @UserFragmentID";

                SqlCommand command = new SqlCommand(sqlExpression, base.Connection);
                command.Parameters.AddWithValue("@UserFragmentID", userFragmentID);
                SqlDataReader reader = command.ExecuteReader();

                System.Collections.ArrayList RoleGuids = new System.Collections.ArrayList();

                while (reader.Read())
                {
                    // Role ids are stored as strings in the default hyphenated Guid form, in
                    // reader order.
                    RoleGuids.Add(reader.GetGuid(0).ToString());
                }

                reader.Close();

                // The array is sized to the number of rows read, so a user with no role rows gets
                // an empty array rather than null.
                roles = new string[RoleGuids.Count];
                RoleGuids.CopyTo(roles);

            }
            #endregion

            #region Find the user computer
            // The computer lookup runs only for a non-null, non-empty name; otherwise both
            // computer ids stay Guid.Empty.
            if ((computerFullQualifiedDNSName != null)
                &&
                (computerFullQualifiedDNSName.Length > 0))
            {
                GetComputerIDByName(computerFullQualifiedDNSName, ref computerObjectID, ref computerFragmentID);
            }
            #endregion
        }

        /// <summary>
        /// Gets the id of a computer by its name
        /// </summary>
        /// <param name="computerName">Name of the computer</param>
        /// <param name="objectID">The guid of the object</param>
        public void GetComputerIDByName(string computerName, ref Guid objectID, ref Guid fragmentID)
        {
            SqlCommand command = new SqlCommand();
            command.Connection = base.Connection;
            command.CommandText = @"SELECT ID, UsedInTypeSPSComputerType
FROM SPSComputerClassBase
WHERE [Name] = @Computer";

            command.Parameters.AddWithValue("@Computer", computerName);

            SqlDataReader reader = null;
            // Any exception from executing or reading is swallowed and both ids are reset to
            // Guid.Empty; when the query simply returns no rows, the ref values keep whatever the
            // caller passed in.
            try
            {
                reader = command.ExecuteReader();

                // Only the first row with the exact name is used: ID goes to fragmentID and
                // UsedInTypeSPSComputerType to objectID.
                if (reader.Read())
                {
                    fragmentID = reader.GetGuid(0);
                    objectID = reader.GetGuid(1);
                }
            }
            catch
            {
                // nothing to do if no record found
                objectID = Guid.Empty;
                fragmentID = Guid.Empty;
            }
            finally
            {
                // The reader is closed in finally whenever it was opened, so the connection is
                // free for later commands even after an exception.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Cache key under which class-to-layout entries are kept in the CacheManager dictionary
        /// keyed by class Guid.
        /// </summary>
        private const String _GUIDLAYOUTGC = "GC-PairsClassIDGLayoutID";
        public ContentGridColumnSorting GetContentGridColumnSortingByClassID(Guid classGuid)
        {
            Guid currentLayoutID = Guid.Empty;
            // The assignment inside the condition both stores and tests the resolved layout id; an
            // unresolved class yields an empty ContentGridColumnSorting instead of null.
            if ((currentLayoutID = GetContentGridLayoutIDByClassID(classGuid)) != Guid.Empty)
                return GetContentGridColumnSortingByGridLayoutID(currentLayoutID);
            else
                return new ContentGridColumnSorting();
        }

        public ContentGridLayoutBase GetContentGridLayoutBaseByClassID(Guid classGuid)
        {
            Guid currentLayoutID = Guid.Empty;
            // Same resolution as GetContentGridColumnSortingByClassID, returning an empty
            // ContentGridLayoutBase when no layout is found.
            if ((currentLayoutID = GetContentGridLayoutIDByClassID(classGuid)) != Guid.Empty)
                return GetContentGridLayoutBaseByGridLayoutID(currentLayoutID);
            else
                return new ContentGridLayoutBase();
        }

        public Guid GetContentGridLayoutIDByClassID(Guid classGuid)
        {
            // A cached entry with a non-empty layout id skips the database lookup.
            GridLayoutShortInfo gsi = SPS.Utility.SessionManager.CacheManager
                                      <Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.GetValue(_GUIDLAYOUTGC, classGuid);
            if ((gsi != null) && (gsi.GridLayoutId != Guid.Empty))
                return gsi.GridLayoutId;

            GridLayoutVersionHelper gh = new GridLayoutVersionHelper(classGuid);
            // On a cache miss, the latest default version for the class is read and only its first
            // row is used; an empty table or a null ID returns Guid.Empty without caching
            // anything, so the next call queries again.
            DataTable dt = gh.GetLatestIsDefaultVersion();
            if ((dt != null) && (dt.Rows.Count > 0))
                if (!dt.Rows[0].IsNull("ID"))
                {
                    // A null LastUpdate falls back to this fixed default, which is formatted as
                    // year/month/day, a literal T, then hour.minute.second with unpadded numbers
                    // and 24-hour hours.
                    DateTime dcr = new DateTime(2000, 1, 1);
                    if (dt.Rows[0]["LastUpdate"] != DBNull.Value)
                        dcr = (DateTime)dt.Rows[0]["LastUpdate"];

                    GridLayoutShortInfo gridLayoutShortInfo = new GridLayoutShortInfo(new Guid(String.Format("{0}", dt.Rows[0]["ID"])), dcr.ToString("yyyy'/'M'/'d'T'H'.'m'.'s"));
                    // SetValue stores the new entry under the class Guid, and the entry it returns
                    // supplies the layout id given back to the caller.
                    return SPS.Utility.SessionManager.CacheManager
                           <Dictionary<Guid, GridLayoutShortInfo>, Guid, GridLayoutShortInfo>.SetValue(_GUIDLAYOUTGC, classGuid, gridLayoutShortInfo).GridLayoutId;
                }

            return Guid.Empty;
        }

        public ContentGridColumnSorting GetContentGridColumnSortingByGridLayoutID(Guid gridLayoutGuid)
        {
            #region check
            // An empty id returns an empty dataset without any lookup.
            if (gridLayoutGuid == Guid.Empty)
                return new ContentGridColumnSorting();

            // The given id is mapped to its latest version, and that version id, not the argument,
            // filters the query; a missing or empty version also yields an empty dataset.
            Guid? gridLayoutGuidVersioned = GridLayoutManager.GetLatestVersionGridLayoutByID(gridLayoutGuid);
            if ((gridLayoutGuidVersioned == null) || (gridLayoutGuidVersioned == Guid.Empty))
                return new ContentGridColumnSorting();
            #endregion

            // The load runs inside the security context's using scope, which is disposed when the
            // method returns the dataset.
            using (new SpsBizLogicSecurityContext())
            {

                FragmentRequestList requestDataset = new FragmentRequestList();

				string[] sortingPosition = new string[] { "ColumnPosition", "ASC" };

                // Besides all column fields, the request adds IsDefaultKeyword from the parent
                // layout base; only rows of that layout version with DisplayColumn = 1 are loaded,
                // sorted by ColumnPosition ascending.
                FragmentRequestBase queryObjectDataOptions = new FragmentRequestBase(
                    "SPSContentClassGridLayoutColumn",
                    ColumnSelectOption.All, "T(SPSContentClassGridLayoutBase).IsDefaultKeyword as IsDefaultKeyword");
				queryObjectDataOptions.Where = String.Format("T(SPSContentClassGridLayoutBase).ID = '{0}' AND DisplayColumn = 1", gridLayoutGuidVersioned);
                queryObjectDataOptions.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sortingPosition));
                requestDataset.Add(queryObjectDataOptions);

                requestDataset.Load();

                ContentGridColumnSorting dataset = new ContentGridColumnSorting();
                // Renaming to ContentGridColumnPosition makes Merge fill the typed dataset's table
                // of that name.
                requestDataset.ListDataSet.Tables["SPSContentClassGridLayoutColumn"].TableName = "ContentGridColumnPosition";
                dataset.Merge(requestDataset.ListDataSet);

                return dataset;
            }
        }

        public ContentGridLayoutBase GetContentGridLayoutBaseByGridLayoutID(Guid gridLayoutGuid)
        {
            #region check
            if (gridLayoutGuid == Guid.Empty)
                return new ContentGridLayoutBase();

            // Same version mapping and empty-result rules as
            // GetContentGridColumnSortingByGridLayoutID.
            Guid? gridLayoutGuidVersioned = GridLayoutManager.GetLatestVersionGridLayoutByID(gridLayoutGuid);
            if ((gridLayoutGuidVersioned == null) || (gridLayoutGuidVersioned == Guid.Empty))
                return new ContentGridLayoutBase();
            #endregion

            using (new SpsBizLogicSecurityContext())
            {
                FragmentRequestList requestDataset = new FragmentRequestList();

                string[] sortingPosition = new string[] { "ID", "ASC" };

                FragmentRequestBase queryObjectDataOptions = new FragmentRequestBase(
                    "SPSContentClassGridLayoutBase",
                    ColumnSelectOption.All, "");
                // Loads the single layout base row whose ID is the latest version id, sorted by
                // ID; the table is then renamed to ContentGridLayoutBaseInfo so Merge fills that
                // typed table.
                queryObjectDataOptions.Where = String.Format("ID = '{0}'", gridLayoutGuidVersioned);
                queryObjectDataOptions.AddExtension(new FragmentRequestExtensionOrdered(0, 0, sortingPosition));
                requestDataset.Add(queryObjectDataOptions);

                requestDataset.Load();

                ContentGridLayoutBase dataset = new ContentGridLayoutBase();
                requestDataset.ListDataSet.Tables["SPSContentClassGridLayoutBase"].TableName = "ContentGridLayoutBaseInfo";
                dataset.Merge(requestDataset.ListDataSet);

                return dataset;
            }
        }
	}
}
