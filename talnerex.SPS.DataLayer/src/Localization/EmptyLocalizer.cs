/*
 * Holds a DataSet and the culture-dependent row helpers that specific localizers build on, while
 * its own PrepareUpdate, FinalizeUpdate and FinalizeLoad hooks do nothing. LocalizedColumnNames
 * picks the attributes of DataDefinition that appear as columns in both BaseTable and CiTable,
 * skipping Guid and Text attributes. The Move helpers copy exactly those columns from one row to
 * another. BaseTable, CiTable and DataDefinition must be set before any helper runs, because the
 * column enumeration reads all three.
 */
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Localization
{
    public class EmptyLocalizer
    {
        protected readonly DataSet LocalizableData;

        public EmptyLocalizer(DataSet localizableData)
        {
            LocalizableData = localizableData;
            // NeutralLcid is captured once at construction from the engine's invariant culture.
            // CurrentLcid, by contrast, is read from the UI culture on every access.
            NeutralLcid= SPSDataEngine.Instance().InvariantCulture.LCID;
        }

        public virtual void PrepareUpdate()
        {
        }

        public virtual void FinalizeUpdate()
        {
        }

        public virtual void FinalizeLoad()
        {
        }

        public DataTable BaseTable { get; set; }
        public DataTable CiTable { get; set; }
        public IDataDefinition DataDefinition { get; set; }

        protected int NeutralLcid { get; }
        protected int CurrentLcid => System.Globalization.CultureInfo.CurrentUICulture.LCID;
        /// <summary>
        /// Defaults to the current UI culture, but subclasses may override it to name a different
        /// base language.
        /// </summary>
        protected virtual int BaseLcid => System.Globalization.CultureInfo.CurrentUICulture.LCID;

        protected void MoveLocalizableContentFromRowToRow(DataRow sourceRow, DataRow targetRow)
        {
            foreach (var columnName in LocalizedColumnNames)
            {
                // The != compares object references, so the write is skipped only when both cells
                // hold the same instance, such as DBNull.Value on both sides.
                if (targetRow[columnName] != sourceRow[columnName])
                {
                    targetRow[columnName] = sourceRow[columnName];
                }
            }
        }

        protected void MoveLocalizableContentFromRowToRowIgnoreNull(DataRow sourceRow, DataRow targetRow)
        {
            foreach (var columnName in LocalizedColumnNames)
            {
                // A null source value never overwrites the target, so a missing translation keeps
                // whatever the target row already holds.
                if (targetRow[columnName] != sourceRow[columnName] && !sourceRow.IsNull(columnName))
                {
                    targetRow[columnName] = sourceRow[columnName];
                }
            }
        }

        /// <summary>
        /// Evaluated lazily and again on each enumeration. It throws if DataDefinition, CiTable or
        /// BaseTable is still null.
        /// </summary>
        protected IEnumerable<string> LocalizedColumnNames
        {
            get
            {
                foreach (var attribute in DataDefinition.AttributeTable)
                {
                    if (attribute.AttributeValueType == AttributeType.GuidType ||
                        attribute.AttributeValueType == AttributeType.TextType)
                    {
                        continue;
                    }

                    if (CiTable.Columns.Contains(attribute.Name) && BaseTable.Columns.Contains(attribute.Name))
                    {
                        yield return attribute.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Writes localized values into the target so they become its accepted baseline, without
        /// losing the user's pending edits to other columns. Unchanged rows are copied and
        /// accepted, so they stay Unchanged. Added rows are copied only, because AcceptChanges
        /// would turn them into Unchanged rows and drop the pending insert.
        /// </summary>
        protected void MoveLocalizableContentFromRowToRowKeepChanges(DataRow sourceRow, DataRow targetRow)
        {
            if (targetRow.RowState == DataRowState.Unchanged)
            {
                MoveLocalizableContentFromRowToRow(sourceRow, targetRow);
                targetRow.AcceptChanges();
            }
            else if (targetRow.RowState == DataRowState.Added)
            {
                MoveLocalizableContentFromRowToRow(sourceRow, targetRow);
            }
            else
            {
                // Remaining case: the row has pending edits. Its current values are snapshotted so
                // edits outside the localized columns can be replayed later.
                var originalItems = targetRow.ItemArray;
                // For each column, slot 0 records whether it was edited before, and slot 1 whether
                // localization overwrote it. The array is sized by BaseTable, so targetRow is
                // expected to have BaseTable's columns.
                var isLocalizedDataSaved = new bool[BaseTable.Columns.Count, 2];

                for (int i = 0; i < BaseTable.Columns.Count; i++)
                {
                    isLocalizedDataSaved[i, 0] = targetRow[i, DataRowVersion.Current] !=
                        targetRow[i, DataRowVersion.Original];
                }

                // Rejecting restores the original values, so that after the copy and AcceptChanges
                // the localized values become the row's original version.
                targetRow.RejectChanges();
                foreach (var columnName in LocalizedColumnNames)
                {
                    targetRow[columnName] = sourceRow[columnName];
                    isLocalizedDataSaved[BaseTable.Columns[columnName].Ordinal, 1] = true;
                }

                targetRow.AcceptChanges();

                // Replays earlier edits only in columns that localization did not touch, which
                // leaves the row Modified again. For example, with Price edited from 5 to 7 and
                // Name localized, Name ends accepted while Price returns to 7 with original 5.
                for (int i = 0; i < BaseTable.Columns.Count; i++)
                {
                    if (isLocalizedDataSaved[i, 0] && !isLocalizedDataSaved[i, 1])
                    {
                        targetRow[i] = originalItems[i];
                    }
                }
            }
        }
    }
}
