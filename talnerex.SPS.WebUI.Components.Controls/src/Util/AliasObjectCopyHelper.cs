/*
 * Copies a dialog tab's form XML and its custom string table from one object to another. Copy
 * overwrites three XML columns, then ensures both objects hold the custom-string table. It then
 * deletes the live destination rows and adds a copy of each source row, linked to the destination.
 * Each copied row also gets the source row's language value, looked up in a language table loaded
 * separately. The public static helpers GetLanguageTable and GetMatchedIds query or compare data
 * and do not touch any instance state.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer;
using System.Data;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
  public class AliasObjectCopyHelper : CopyObjectsStrategy
  {
    #region Constructor

    public AliasObjectCopyHelper(SPSObject sourceObject, SPSObject destObject)
      : base(sourceObject, destObject)
    { }

    public AliasObjectCopyHelper(Guid sourceTypeID, Guid sourceObjectID, Guid destTypeID, Guid destObjectID)
      : base(sourceTypeID, sourceObjectID, destTypeID, destObjectID)
    { }

    public AliasObjectCopyHelper(SPSObject sourceObject, Guid destTypeID, Guid destObjectID)
      : base(sourceObject, destTypeID, destObjectID)
    { }

    public AliasObjectCopyHelper(Guid sourceTypeID, Guid sourceObjectID, SPSObject destObject)
      : base(sourceTypeID, sourceObjectID, destObject)
    { }

    #endregion

    #region const & private member

    private const string _tabTableName     = "SPSContentClassObjectDialogTab";
    private const string _customStringTableName = "SPSCustomStringsClass";

    #endregion

    #region implementation
    public override void Copy(bool saveObjectAfteCopy, talnerex.SPS.DataLayer.Transaction.SPSTransaction transaction)
    {
      // Each call copies one column of the tab table straight across, overwriting whatever the
      // destination held.
      CopyXml("FormXml");
      CopyXml("OriginalVersion");    
      CopyXml("PreviousVersion");

      CopyCustomStringTable();

      if (saveObjectAfteCopy)
      {
        if (transaction != null)
          DestObject.Update(transaction);
        else
          DestObject.Update();
      }
    }

    private void CopyXml(string xmlForm)
    {
      DestObject[_tabTableName][xmlForm] = SourceObject[_tabTableName][xmlForm];
    }

    /// <summary>
    /// Copy the custom string table.
    /// </summary>
    private  void CopyCustomStringTable()
    {
      // Both tables must be present before the delete and copy passes index them by name.
      if (SourceObject.ObjectDataSet.Tables[_customStringTableName] == null)
        LoadMultiFragments(SourceObject, _customStringTableName);
      if (DestObject.ObjectDataSet.Tables[_customStringTableName] == null)
        LoadMultiFragments(DestObject, _customStringTableName);

      // Deletion must come first; running it after CopyResources would also mark the new copies
      // deleted.
      RemoveDestinationTable();
      CopyResources();
    }

    private void CopyResources()
    {
      // The language table is fetched once per copy, keyed by the source object's ID, rather than
      // once per row.
      DataTable srcLangugageTable = GetLanguageTable(SourceObject);
      DataStructureHelper destStructureHelper = new DataStructureHelper(DestObject.ObjectDataSet);

      // copy every ressource from the source to create the matching one in the target
      foreach (DataRow sourceRow in SourceObject.ObjectDataSet.Tables[_customStringTableName].Rows)
      {
        DataRow newRow = destStructureHelper.ClassTable[_customStringTableName].NewRow();
        newRow["ID"] = SequentialGuid.NewSqlGuid();
        newRow["Value"] = sourceRow["Value"];
        newRow["Key"] = sourceRow["Key"];

        newRow["Expression-ObjectID"] = DestObject.ID;
        newRow["Expression-TypeID"] = DestObject.TypeID;
        newRow["UsedInTypeSPSContentTypeObjectDialogTab"] = DestObject.ObjectID;

        destStructureHelper.ClassTable[_customStringTableName].Rows.Add(newRow);

        // Language rows are linked to a custom string through Owner, which holds that string row's
        // ID.
        DataRow[] rows = srcLangugageTable.Select(string.Format("Owner = '{0}'", sourceRow["ID"]));
        
        // The language value is carried over only when exactly one language row matches. With zero
        // or several matches, the new row keeps just the plain Value copied above.
        if (rows.Length == 1)
        {
          destStructureHelper.SetLanguageAttribute(newRow, rows[0]["Value"].ToString(), "Value", ConvertHelper.ParseInt(rows[0]["LCID"], 7));
        }
      }
    }

    private void RemoveDestinationTable()
    {
      // loop backwards
      for (int i = DestObject.ObjectDataSet.Tables[_customStringTableName].Rows.Count - 1; i > -1; i--)
      {
        // Going backwards keeps indices valid, because deleting a row that was only added removes
        // it from the collection; rows already deleted are skipped.
        if (DestObject.ObjectDataSet.Tables[_customStringTableName].Rows[i].RowState == DataRowState.Deleted)
          continue;

        DestObject.ObjectDataSet.Tables[_customStringTableName].Rows[i].Delete();
      }
    }


    #region Loader Methods


    private DataTable GetLanguageTable(SPSObject spsObject)
    {
      return GetLanguageTable(spsObject.ID, _customStringTableName);
    }

    public static DataTable GetLanguageTable(Guid objectId, string spsClassName)
    {
      // This queries the "-CI" class whose Owner is a row of spsClassName belonging to objectId.
      // For class X and id G, it loads class "X-CI" with the condition Subquery(X as cs,
      // cs.[Expression-ObjectID], cs.ID = base.Owner) = 'G'. It returns null when no table comes
      // back.
      FragmentRequestList requestList = LoadFragment(string.Format("{0}-CI", spsClassName), string.Format("Subquery({1} as cs ,  cs.[Expression-ObjectID] , cs.ID = base.Owner)  = '{0}'", objectId, spsClassName), "");

      if (requestList.ListDataSet.Tables.Count > 0)
        return requestList.ListDataSet.Tables[0];
      else
        return null;
    }

    public static Dictionary<Guid, Guid> GetMatchedIds(SPSObject srcSpsObject, SPSObject destSpsObject, string spsClassName, string matchField)
    {
      DataTable srcTable = srcSpsObject.ObjectDataSet.Tables[spsClassName];
      DataTable destTable = destSpsObject.ObjectDataSet.Tables[spsClassName];

      Dictionary<Guid, Guid> ids = new Dictionary<Guid, Guid>();
      foreach (DataRow row in srcTable.Rows)
      {
        // Single quotes are doubled so the value forms a valid string literal in the Select
        // filter, for example O'Neil becomes O''Neil.
        DataRow[] dr = destTable.Select(string.Format("{0}='{1}'", matchField, row[matchField].ToString().Replace("'", "''")));
        // A source row is mapped only when exactly one destination row has the same matchField
        // value; no match or an ambiguous match leaves it out of the result.
        if (dr == null || dr.Length != 1)
          continue;

        ids[(Guid)row["ID"]] = (Guid)dr[0]["ID"];
      }

      return ids;
    }


    static private FragmentRequestList LoadFragment(string className, string whereExpression, string additionalCols)
    {
      FragmentRequestList requestList = new FragmentRequestList();
      // The request loads all columns except blobs, plus any extra columns the caller names.
      FragmentRequestBase request = new FragmentRequestBase(className, ColumnSelectOption.AllColumns | ColumnSelectOption.NoBlobs, additionalCols);
      // A null or empty expression leaves Where unset.
      if (!string.IsNullOrEmpty(whereExpression))
        request.Where = whereExpression;
      requestList.Add(request);
      requestList.Load();
      return requestList;
    }

    private void LoadMultiFragments(SPSObject dataObject, string spsClass)
    {
      // load classmultifragments
      ObjectRequest req = new ObjectRequest(dataObject, new string[] { spsClass });
      // Columns are widened to all columns so the copy can read every field of the loaded
      // fragment.
      req.FragmentRequestList[spsClass].ColumnSelectOption |= ColumnSelectOption.AllColumns;
      req.Load();
    }
    #endregion

    #endregion
  }
}
