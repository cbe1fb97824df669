namespace talnerex.SPS.WebUI.Components.Controls.Util {

	/// <summary>
	/// Load only one fragment into dataset.
	/// </summary>
	public class LoadFragmentHelper {
		private string _className;
		private string _whereExpression;
		private talnerex.SPS.DataLayer.FragmentRequestList _reqList;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="className">Name of the object type.</param>
		/// <param name="whereExpression">Filter expression.</param>
		public LoadFragmentHelper(string className, string whereExpression) { 
			_className = className;
			_whereExpression = whereExpression;
		}

		/// <summary>
		/// Loads required fragment.
		/// </summary>
		public talnerex.SPS.DataLayer.FragmentRequestList Load() {
			return LoadFragment();
		}

		/// <summary>
		/// Function for loading data from database.
		/// </summary>
		/// <returns>Data as request list.</returns>
		protected virtual talnerex.SPS.DataLayer.FragmentRequestList LoadFragment() {
			// Each load replaces the stored request list, and Rows reads from this last result.
			_reqList = new talnerex.SPS.DataLayer.FragmentRequestList();
			talnerex.SPS.DataLayer.FragmentRequestBase reqBase = new talnerex.SPS.DataLayer.FragmentRequestBase(_className,talnerex.SPS.DataLayer.ColumnSelectOption.Display,null);
			if (!string.IsNullOrEmpty(_whereExpression)) reqBase.Where = _whereExpression;
			_reqList.Add(reqBase);
			_reqList.Load();
			return _reqList;
		}

		/// <summary>
		/// List of rows.
		/// </summary>
		public System.Data.DataRowCollection Rows {
			// Reading Rows before Load throws, because the request list is only created there.
			get { 
				// Null is returned when the load produced no table, not an empty collection.
				if (_reqList.ListDataSet.Tables.Count > 0) {
					return _reqList.ListDataSet.Tables[0].Rows;
				} else
					return null; 
			}

		}

	}
}
