/*
 * Holds one locale's display name for a schema class as an original name, a custom override and a
 * deleted flag. The DisplayName property picks among them by whether the SPSDataEngine singleton
 * reports IsProtected: unprotected mode reads and writes only the original, while protected mode
 * prefers the custom name unless the entry is deleted. UpdateRow copies the three stored values
 * into a DataRow. The constructor that takes a schema class matters because the protected setter
 * passes UsedInSchemaClass to ProtectionManager.IsCustomItem.
 */
using System;
using System.Data;
using System.Linq;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    internal class CultureValue
    {
        internal CultureValue()
        {
        }

        internal CultureValue(BasicSchemaPublicClass usedInSchemaClass)
        {
            this.UsedInSchemaClass = usedInSchemaClass;
        }

        public Int32 Lcid { get; set; }

        public String OriginalDisplayName { get; set; }

        public String CustomDisplayName { get; set; }

        public Boolean IsDeleted { get; set; }

        internal Guid UsedInSchemaClassId { get; set; }

        public BasicSchemaPublicClass UsedInSchemaClass { get; internal set; }

        public String DisplayName
        {
            get
            {
                // Unprotected reads ignore IsDeleted and CustomDisplayName entirely, so a deleted
                // entry still shows its original name here.
                if (!SPSDataEngine.Instance().IsProtected)
                {
                    return this.OriginalDisplayName;
                }

                if (this.IsDeleted)
                {
                    return null;
                }

                // A custom name that is null or "" counts as absent and falls back to the
                // original.
                if (String.IsNullOrEmpty(this.CustomDisplayName))
                {
                    return this.OriginalDisplayName;
                }
                else
                {
                    return this.CustomDisplayName;
                }
            }
            set
            {
                if (!SPSDataEngine.Instance().IsProtected)
                {
                    this.OriginalDisplayName = value;
                }
                else if (talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection.ProtectionManager.IsCustomItem(this.UsedInSchemaClass))
                {
                    // Custom items keep both fields equal, so later protected reads return the
                    // same value through either path.
                    this.OriginalDisplayName = value;
                    this.CustomDisplayName = value;
                }
                else
                {
                    // Clearing a name that has an original marks the entry deleted instead of
                    // storing an empty override. Example: Original "Title", set "" gives IsDeleted
                    // true and Custom null, so a protected read returns null; setting "Heading"
                    // afterwards clears IsDeleted and stores Custom "Heading". If the original is
                    // also empty, the empty value is stored as custom and reads fall back to the
                    // original.
                    if (String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(this.OriginalDisplayName))
                    {
                        this.IsDeleted = true;
                        this.CustomDisplayName = null;
                    }
                    else
                    {
                        this.IsDeleted = false;
                        this.CustomDisplayName = value;
                    }
                }
            }
        }

        /// <summary>
        /// Lcid and IsDeleted play no part here, so a deleted entry with both names null still
        /// counts as null.
        /// </summary>
        public Boolean IsNull => OriginalDisplayName == null &&
            this.CustomDisplayName == null;

        public void UpdateRow(DataRow rowCIValues)
        {
            // Each column is written only if the row's table has it, so one method serves tables
            // holding any subset of these columns; null names become DBNull.Value.
            if (rowCIValues.Table.Columns.Contains("DisplayName"))
            {
                if (this.OriginalDisplayName == null)
                {
                    rowCIValues["DisplayName"] = DBNull.Value;
                }
                else
                {
                    rowCIValues["DisplayName"] = this.OriginalDisplayName;
                }
            }
            if (rowCIValues.Table.Columns.Contains("DisplayNameCustom"))
            {
                if (this.CustomDisplayName == null)
                {
                    rowCIValues["DisplayNameCustom"] = DBNull.Value;
                }
                else
                {
                    rowCIValues["DisplayNameCustom"] = this.CustomDisplayName;
                }
            }
            if (rowCIValues.Table.Columns.Contains("DeletedDisplayName"))
            {
                if (this.IsDeleted)
                {
                    // The deletion flag is stored as the integers 1 and 0.
                    rowCIValues["DeletedDisplayName"] = 1;
                }
                else
                {
                    rowCIValues["DeletedDisplayName"] = 0;
                }
            }
        }

    }
}
