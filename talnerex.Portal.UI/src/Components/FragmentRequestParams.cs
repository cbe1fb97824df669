using System;

using talnerex.SPS.DataLayer;

namespace talnerex.Portal.UI.Components
{
    /// <summary> Container class for neccessary data for FragmentRequest </summary>
    public class FragmentRequestParams
    {
        /// <summary>
        /// Callers that need other column selection must set it explicitly.
        /// </summary>
        private ColumnSelectOption _columnSelectionOption = ColumnSelectOption.AddSystemAndUserdefinedColumns;
        /// <summary> Default value is: ColumnSelectOption.AddSystemAndUserdefinedColumns </summary>
        public ColumnSelectOption ColumnSelectionOption 
        {
            get { return _columnSelectionOption; }
            set { _columnSelectionOption = value; }
        }

        private string[] _orderByArray = null;
        /// <summary> Default value is: null </summary>
        public String[] OrderByArray
        {
            get { return _orderByArray; }
            set { _orderByArray = value; }
        }

        /// <summary>
        /// Zero is the default; its meaning is decided by the request that uses these parameters.
        /// </summary>
        private int _itemsCount = 0;
        /// <summary> Default value is: 0 </summary>
        public int ItemsCount
        {
            get { return _itemsCount; }
            set { _itemsCount = value; }
        }

        private int _start = 0;
        /// <summary> Default value is: 0 </summary>
        public int Start
        {
            get { return _start; }
            set { _start = value; }
        }
    }
}
