using System;
using System.Data;
using System.Runtime.Serialization;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Custom class used for serialization of grid datarows
    /// </summary>
    [Serializable()]
    public class InfragisticsRows : ISerializable
    {
        /// <summary>
        /// Serialized datarows
        /// </summary>
        public DataRow[] Rows;

        /// <summary>
        /// The array is stored as given, not copied, so later changes by the caller are visible
        /// through Rows.
        /// </summary>
        public InfragisticsRows(DataRow[] rows)
        {
            Rows = rows;
        }

        /// <summary>
        /// Deserialization constructor; it reads the same "Rows" key that GetObjectData writes, so
        /// the two names must stay in sync.
        /// </summary>
        protected InfragisticsRows(SerializationInfo info, StreamingContext context)
        {
            DataTable table = (DataTable)info.GetValue("Rows", typeof(DataTable));
            if (table != null)
            {
                Rows = new DataRow[table.Rows.Count];
                table.Rows.CopyTo(Rows, 0);
            }
        }
        #region ISerializable Members

        /// <summary>
        /// Stores the property values into the Info SerializationInfo instance.
        /// </summary>
        /// <param name="info">The SerializationInfo instance holding the serialized values of the instance.</param>
        /// <param name="context">The StreamingContext.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
       SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the whole array as one table under a single key; the constructor above reads it back.
            DataTable table = null;
            if (Rows != null)
            {
                table = Rows.Length > 0 ? Rows[0].Table.Clone() : new DataTable();
                table.RemotingFormat = SerializationFormat.Binary;
                foreach (DataRow row in Rows)
                {
                    table.ImportRow(row);
                }
            }
            info.AddValue("Rows", table);
        }

        #endregion
    }
}
