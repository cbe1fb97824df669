/*
 * Replaces the destination object's additional-attribute rows with copies of the source object's
 * rows. Copy first loads that table into either object's dataset if it is absent. It then marks
 * every live destination row deleted, adds one new row per source row, and saves the destination
 * object only if asked to. The delete pass has to run before the add pass, or the newly added rows
 * would be deleted with the old ones.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.BizLayer;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
  public class AdditionalAttributesCopyHelper : CopyObjectsStrategy
  {
    private const string _additionalAttributesTableName = "SPSComplianceRuleAdditionalAttributes";

    #region Constructor

    public AdditionalAttributesCopyHelper(SPSObject sourceObject, SPSObject destObject)
      : base(sourceObject, destObject)
    { }

    public AdditionalAttributesCopyHelper(Guid sourceTypeID, Guid sourceObjectID, Guid destTypeID, Guid destObjectID)
      : base(sourceTypeID, sourceObjectID, destTypeID, destObjectID)
    { }

    public AdditionalAttributesCopyHelper(Guid sourceTypeID, Guid sourceObjectID, SPSObject destObject)
      : base(sourceTypeID, sourceObjectID, destObject)
    { }

    public AdditionalAttributesCopyHelper(SPSObject sourceObject, Guid destTypeID, Guid destObjectID)
      : base(sourceObject, destTypeID, destObjectID)
    { }

    #endregion

    public override void Copy(bool saveObjectAfteCopy, talnerex.SPS.DataLayer.Transaction.SPSTransaction transaction)
    {
      // Both datasets must hold the table before the delete and copy passes look it up by name, so
      // each one is loaded only when it is missing.
      if (SourceObject.ObjectDataSet.Tables[_additionalAttributesTableName] == null)
        LoadMultiFragments(SourceObject, _additionalAttributesTableName);
      if (DestObject.ObjectDataSet.Tables[_additionalAttributesTableName] == null)
        LoadMultiFragments(DestObject, _additionalAttributesTableName);

      // Clearing before adding means the destination ends up with exactly the source's rows;
      // swapping these two calls would delete the copies too.
      RemoveDestinationTable();
      CopyAdditionalAttributes();

      if (saveObjectAfteCopy)
      {
        // A caller-supplied transaction lets this save take part in a larger unit of work; without
        // one the object saves on its own.
        if (transaction != null)
          DestObject.Update(transaction);
        else
          DestObject.Update();
      }
    }

    private void RemoveDestinationTable()
    {
      // loop backwards
      for (int i = DestObject.ObjectDataSet.Tables[_additionalAttributesTableName].Rows.Count - 1; i > -1; i--)
      {
        // Rows already marked deleted are left alone. Going backwards matters because deleting a
        // row that was only added removes it from the collection, which would shift the indices of
        // any rows after it.
        if (DestObject.ObjectDataSet.Tables[_additionalAttributesTableName].Rows[i].RowState == DataRowState.Deleted)
          continue;
        
        DestObject.ObjectDataSet.Tables[_additionalAttributesTableName].Rows[i].Delete();

      }
    }

    private void LoadMultiFragments(SPSObject dataObject, string spsClass)
    {
      // load classmultifragments
      ObjectRequest req = new ObjectRequest(dataObject, new string[] { spsClass });
      // Columns are widened to all columns so that every field read during the copy is present in
      // the loaded fragment.
      req.FragmentRequestList[spsClass].ColumnSelectOption |= ColumnSelectOption.AllColumns;
      req.Load();
    }

    private void CopyAdditionalAttributes()
    {
      DataStructureHelper destStructureHelper = new DataStructureHelper(DestObject.ObjectDataSet);

      // copy every aa row from the source to create the matching one in the target
      foreach (DataRow sourceRow in SourceObject.ObjectDataSet.Tables[_additionalAttributesTableName].Rows)
      {
        DataRow newAaRow = destStructureHelper.ClassTable[_additionalAttributesTableName].NewRow();
        // Each copy gets a fresh ID. Only AttributeId, ClassId and Alias come from the source; the
        // three owner columns below point at the destination object instead.
        newAaRow["ID"] = SequentialGuid.NewSqlGuid();
        newAaRow["AttributeId"] = sourceRow["AttributeId"];
        newAaRow["ClassId"] = sourceRow["ClassId"];
        newAaRow["Alias"] = sourceRow["Alias"];

        newAaRow["Expression-ObjectID"] = DestObject.ID;
        newAaRow["Expression-TypeID"] = DestObject.TypeID;
        newAaRow["UsedInTypeSPSComplianceRuleType"] = DestObject.ObjectID;

        destStructureHelper.ClassTable[_additionalAttributesTableName].Rows.Add(newAaRow);

      }
    }
  }
}
