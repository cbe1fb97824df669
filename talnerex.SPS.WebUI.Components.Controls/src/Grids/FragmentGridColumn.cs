/*
 * A column for the Infragistics UltraWebGrid that carries an expression string, a format string
 * and a Bind flag, which both constructors set to true. When the column joins a collection, it
 * fills in a missing Key and BaseColumnName before the base class registers it.
 */
#region using

using Infragistics.WebUI.UltraWebGrid;

#endregion

namespace talnerex.SPS.WebUI.Components.Controls.Grids
{
    public class FragmentGridColumn : UltraGridColumn
    {
        private string _DataExpression; // Result of expression
        private string _DataFormat; // String format
        private bool _Bind;

        public FragmentGridColumn(string key, string header, ColumnType columnType, object dataVal) : base(key, header, columnType, dataVal)
        {
            Bind = true;
        }
        /// <summary>
        /// intitializes a new instance of the FragmentGridColumn class.
        /// </summary>
        public FragmentGridColumn()
        {
            Bind = true;
        }

        protected override void OnAddedToCollection(KeyedObjectCollectionBase primaryCollection)
        {
            // An empty key becomes "ExprColumn" plus the column's Index, so a column at index 3
            // gets "ExprColumn3". BaseColumnName then falls back to that key.
            if (Key == null || Key == string.Empty) Key = "ExprColumn" + Index.ToString();
            if (BaseColumnName == null || BaseColumnName == string.Empty) BaseColumnName = Key;

            // The base call comes last so that the collection registers the key that was just
            // filled in.
            base.OnAddedToCollection(primaryCollection);
        }


        public string DataExpression
        {
            get { return _DataExpression; }
            set { _DataExpression = value; }
        }
        public string DataFormat
        {
            get { return _DataFormat; }
            set { _DataFormat = value; }
        }
        public bool Bind
        {
            get { return _Bind; }
            set { _Bind = value; }
        }
    }
}
