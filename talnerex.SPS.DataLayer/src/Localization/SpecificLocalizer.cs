using System.Data;
using System.Globalization;
using System.Linq;
using SequentialGuid;

namespace talnerex.SPS.DataLayer.Localization
{
    /// <summary>
    /// Moves data between tables in respect of the current LCID assigned to the <see cref="SPSDataEngine"/>.
    /// </summary>
    public class SpecificLocalizer : NeutralLocalizer
    {
        /// <summary>
        /// For a specific UI culture, the parent neutral culture is used, for example de-DE becomes
        /// de. This lets one per-language row serve all regional variants.
        /// </summary>
        protected override int BaseLcid => CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture.LCID : CultureInfo.CurrentUICulture.Parent.LCID;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificLocalizer" /> class.
        /// </summary>
        /// <param name="localizableData">A dataset containing the tables to be localized.</param>
        public SpecificLocalizer(DataSet localizableData)
            : base(localizableData)
        {
        }

        /// <summary>
        /// Prepares the update.
        /// </summary>
        public override void PrepareUpdate()
        {
            // Unlike NeutralLocalizer, added rows are also written to a per-language row, under
            // BaseLcid.
            foreach (var baseRow in BaseTable.Rows.Cast<DataRow>())
            {
                // Deleted rows only expose Original values, so the children are found through that
                // version.
                if (baseRow.RowState == DataRowState.Deleted)
                {
                    //Workaround for 3910. I don't proof why but this is necessary to get rid of orphans.
                    //DataRelation doesn't work on Deleted rows because the DataRowVersion Original will be used.
                    foreach (var dataRow in baseRow.GetChildRows(DataDefinition.Name + ".CIValues", DataRowVersion.Original))
                    {
                        dataRow.Delete();
                        // Accepting each delete detaches the child immediately so that no orphan
                        // is written.
                        dataRow.AcceptChanges();
                    }

                    continue;
                }

                // An existing row is written to the current UI language. A new row is written to
                // the base language so that it has a fallback text for every regional variant.
                var updateLcid = CurrentLcid;

                if (baseRow.RowState == DataRowState.Added)
                {
                    // New objects are stored under the neutral parent culture rather than the
                    // specific one.
                    updateLcid = BaseLcid;
                }

                var neutralRow = baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(NeutralLcid));
                var specificRow = baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(updateLcid));

                // With no row for the target language, the base-language row is reused, and the
                // save goes there instead.
                if (specificRow == null)
                {
                    specificRow = baseRow.GetChildRows(DataDefinition.Name + ".CIValues").FirstOrDefault(r => r["LCID"].Equals(BaseLcid));
                    updateLcid = BaseLcid;
                }

                // When neither row exists, a new one is created, so the edit is never lost.
                if (specificRow == null)
                {
                    specificRow = CiTable.NewRow();

                    specificRow["ID"] = SequentialGuid.NewSqlGuid();
                    specificRow["Owner"] = baseRow["ID"];
                    specificRow["LCID"] = updateLcid;

                    CiTable.Rows.Add(specificRow);
                }

                // The content is copied before the neutral text is restored into the base row;
                // reversing the order would store neutral content as the translation.
                MoveLocalizableContentFromRowToRow(baseRow, specificRow);

                if (neutralRow != null)
                {
                    MoveLocalizableContentFromRowToRowKeepChanges(neutralRow, baseRow);
                }

                // Don't delete it earlier, because rowChangedDeleted would be raised and the complete row will be deleted.
                if (neutralRow != null)
                {
                    // Deleted only after the content moves, to avoid row-deleted handling on the
                    // whole object.
                    neutralRow.Delete();
                    // Workaround to get deleted row into adapter.Update. Dark magic.
                    if (neutralRow.RowState != DataRowState.Detached)
                    {
                        // Accepting the delete drops the in-memory neutral row so that it never
                        // reaches the database.
                        neutralRow.AcceptChanges();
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
