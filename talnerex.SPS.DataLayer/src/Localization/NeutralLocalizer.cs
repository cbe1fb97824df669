using System.Data;
using System.Linq;
using SequentialGuid;

namespace talnerex.SPS.DataLayer.Localization
{
    /// <summary>
    /// Moves data between tables in respect of the current LCID assigned to the <see cref="SPSDataEngine"/>.<br/>
    /// Localization aspects are deactivated.
    /// </summary>
    public class NeutralLocalizer : EmptyLocalizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NeutralLocalizer" /> class.
        /// </summary>
        /// <param name="localizableData">A dataset containing the tables to be localized.</param>
        public NeutralLocalizer(DataSet localizableData)
            : base( localizableData )
        {        
        }

        /// <summary>
        /// Prepares the update.
        /// </summary>
        public override void PrepareUpdate()
        {
            // Only rows with the current LCID are pushed into per-language rows here. Added base
            // rows are skipped entirely, so new objects keep their content in the base row only.
            foreach (var baseRow in BaseTable.Rows.Cast<DataRow>())
            {
                // Deleted rows expose their values only through the Original version, so the child
                // lookup below must ask for DataRowVersion.Original.
                if (baseRow.RowState == DataRowState.Deleted)
                {
                    //Workaround for 3910. Don't proof why but this is necessary to get rid of orphans.
                    foreach (var dataRow in baseRow.GetChildRows(DataDefinition.Name + ".CIValues", DataRowVersion.Original))
                    {
                        dataRow.Delete();
                        // Accepting the delete detaches each child at once. This keeps them from
                        // being written again as orphans of the deleted base row.
                        dataRow.AcceptChanges();
                    }

                    continue;
                }

                if (baseRow.RowState == DataRowState.Added)
                {
                    continue;
                }

                // The neutral row is the one FinalizeLoad created from the base row's content. It
                // is null if FinalizeLoad has not run for this base row.
                var neutralRow = baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(NeutralLcid));

                // At most one row is processed because of the break. Duplicate rows with the
                // current LCID after the first are left untouched.
                foreach (var row in baseRow.GetChildRows(DataDefinition.Name + ".CIValues").Where(r => r["LCID"].Equals(CurrentLcid)))
                {
                    // The edited base content goes into the row for the current language first.
                    // Only then is the neutral content copied back into the base row.
                    MoveLocalizableContentFromRowToRow(baseRow, row);

                    if (neutralRow != null)
                    {
                        // This restores the neutral text into the base row so that the base table
                        // keeps neutral-language values, and the base row's pending changes are
                        // kept.
                        MoveLocalizableContentFromRowToRowKeepChanges(neutralRow, baseRow);
                    }

                    break;
                }

                // Don't delete it earlier, because rowChangedDeleted would be raised and the complete row will be deleted.
                if (neutralRow != null)
                {
                    // The row is deleted only after the content has been moved back. Deleting it
                    // earlier would fire the row-deleted handling for the whole object.
                    neutralRow.Delete();
                    // Workaround to get deleted row into adapter.Update. Dark magic.
                    if (neutralRow.RowState != DataRowState.Detached)
                    {
                        // The neutral row is never stored. Accepting the delete removes it from
                        // the table, and it is only reached when the row did not already detach on
                        // Delete.
                        neutralRow.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the load.
        /// </summary>
        public override void FinalizeLoad()
        {
            // Every base row gets a fresh in-memory neutral row that holds its original
            // base-language content. PrepareUpdate later uses it to restore the base row.
            foreach (var baseRow in BaseTable.Rows.Cast<DataRow>())
            {
                var neutralRow = CiTable.NewRow();

                // The key is sequential so that any stored rows cluster by insert order. This row
                // itself is never saved.
                neutralRow["ID"] = SequentialGuid.NewSqlGuid();
                neutralRow["LCID"] = NeutralLcid;
                neutralRow["Owner"] = baseRow["ID"];

                MoveLocalizableContentFromRowToRow(baseRow, neutralRow);

                CiTable.Rows.Add(neutralRow);
                // Marked Unchanged so the adapter treats it as existing and does not insert it.
                neutralRow.AcceptChanges();

                // Prefers the current language and falls back to BaseLcid. If neither exists, the
                // base row keeps its own content.
                var customValueDataRow = baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(CurrentLcid)) ??
                                        baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(BaseLcid));

                if (customValueDataRow != null)
                {
                    // The state is captured before the move, because copying values into the row
                    // would turn Unchanged into Modified.
                    var rowState = baseRow.RowState;
                    // Null values in the language row do not overwrite base content, so missing
                    // translations show the base text.
                    MoveLocalizableContentFromRowToRowIgnoreNull(customValueDataRow, baseRow);
                    if (rowState == DataRowState.Unchanged)
                    {
                        // A row that was clean before the copy is returned to clean, so that
                        // displaying translated values alone does not trigger a save.
                        baseRow.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the update.
        /// </summary>
        public override void FinalizeUpdate()
        {
            // Needed for UpdateAddresses to proper work. Do not remove this call.
            FinalizeLoad();
        }
    }
}
