using System;
using System.Data;
using System.Web.UI;
using talnerex.Portal.UI.Components;

namespace talnerex.Portal.UI
{
	/// <summary>
	/// Holds one page of rows together with the total row count across all pages, which is used for
	/// paging.
	/// </summary>
	public class DataBoundUserControlData : IDataBoundData
	{
		#region Properties
		/// <summary>
		/// Gets or sets the data query result.
		/// </summary>
		/// <value>The result data.</value>
		public DataTable Data
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the total count.
		/// </summary>
		/// <value>The total count.</value>
		public int TotalCount
		{
			get;
			set;
		}
		#endregion
	}

	public abstract class ListUserControl : DataBoundUserControl
	{
		private string _rowTemplate = string.Empty;
		private string _whereExpression = string.Empty; //filter for sql queries executed by this control (should not be modified in subclasses)
		private talnerex.Portal.UI.Controls.PagedDataList _dataBoundControl = null;

		#region Properties       
		/// <summary>
		/// Gets or sets the name of the user control for the row template.
		/// </summary>
		/// <value>The name of the row template.</value>
		public String RowTemplate
		{
			get
			{
				return _rowTemplate;
			}
			set
			{
				_rowTemplate = value;
			}
		}

		protected virtual String DefaultRowTemplate
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the where expression.
		/// </summary>
		/// <value>The where expression.</value>
		public virtual String WhereExpression
		{
			get
			{
				return _whereExpression;
			}
			set
			{
				_whereExpression = value;
			}
		}

		/// <summary>
		/// Gets the current user's ID.
		/// </summary>
		/// <value>The user ID.</value>
		public Guid CurrentUserID
		{
			get
			{
				return talnerex.SPS.Security.SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
			}
		}

		/// <summary>
		/// Gets or sets the data bound control.
		/// </summary>
		/// <value>The data bound control.</value>
		public talnerex.Portal.UI.Controls.PagedDataList DataBoundControl
		{
			get
			{
				return _dataBoundControl;
			}
			set
			{
				_dataBoundControl = value;
			}
		}
		#endregion

		/// <summary>
		/// Initializes the row template.
		/// </summary>
		private void InitRowTemplate()
		{
			// An explicitly set template takes precedence; the default applies only when none is
			// set.
			if (string.IsNullOrEmpty(RowTemplate) && !string.IsNullOrEmpty(DefaultRowTemplate))
			{
				RowTemplate = DefaultRowTemplate;
			}
		}

		protected override String GetWhereExpression()
		{
			return WhereExpression;
		}

		private DataRow GetDataItemRow()
		{
			DataRow row = null;
			// Only valid during data binding of a row; outside that, or for non-DataRowView items,
			// the result is null.
			DataRowView rowView = this.Page.GetDataItem() as DataRowView;
			if (rowView != null)
			{
				row = rowView.Row;
			}
			return row;
		}

		protected string GetDataRowViewValue(String columnName)
		{
			// An empty string is returned when there is no current row.
			String value = String.Empty;
			DataRow row = GetDataItemRow();
			if (row != null)
			{
				value = Portal.Client.Common.DataHelper.GetRowValue(row, columnName);
			}
			return value;
		}

		protected T GetDataRowViewValue<T>(String columnName)
		{
			// default(T) is returned when there is no current row, so value types read as 0 or
			// false.
			T value = default(T);
			
			DataRow row = GetDataItemRow();
			if (row != null)
			{
				value = Portal.Client.Common.DataHelper.GetRowValue<T>(row, columnName);
			}
			return value;
		}


		protected T FindControl<T>(System.Web.UI.Control container, String controlID) where T : class
		{
			T result = default(T);
			if (container != null)
			{
				result = container.FindControl(controlID) as T;
			}
			return result;
		}

		protected override DataTable GetData()
		{
			DataTable data = base.GetData();

			//in case the current page is empty the first page is loaded
			if (DataBoundControl != null)
			{
				// If a deletion or a filter change leaves the requested page past the end, paging
				// resets to the first page and the data is fetched again. Example: Start 20 with 0
				// rows gives a refetch with Start 0.
				if (data.Rows.Count == 0 && SelectParams.Start > 0)
				{
					DataBoundControl.CurrentPage = 0;
					// The cached result is cleared so that the second base.GetData actually
					// queries again.
					ResetData();
					SelectParams.Start = 0;
					data = base.GetData();
				}

				DataBoundControl.DataSourceCount = GetDataItemCount();
				
			}

			return data;
		}
		protected override void InitSelectParams(FragmentRequestParams selectParams)
		{
			if (DataBoundControl != null)
			{
				// This is a zero-based page index. Example: page 2 with size 10 gives Start 20 and
				// 10 items.
				selectParams.Start = DataBoundControl.CurrentPage * DataBoundControl.PageSize;
				selectParams.ItemsCount = DataBoundControl.PageSize;
			}

			base.InitSelectParams(selectParams);
		}
		protected override void BindData(DataTable data)
		{
			if (DataBoundControl != null)
			{
				DataBoundControl.DataSource = data.DefaultView;
				DataBoundControl.DataBind();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Resolved before base.OnInit so that the control and its handler exist before the
			// base class starts loading data.
			DataBoundControl = GetDataBoundControl();
			if (DataBoundControl != null)
			{
				DataBoundControl.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(DataBoundControlItemDataBound);
			}

			InitRowTemplate();
			
			
			base.OnInit(e);
		}

		protected virtual ITemplate LoadRowTemplate(System.Web.UI.WebControls.DataListItem dataListItem)
		{
			#region Row Template
			if (!string.IsNullOrEmpty(RowTemplate))
			{
				// A new template control is loaded for every data row. It is given this list
				// control when it derives from BaseGridTemplate, and null is returned if it is not
				// an ITemplate.
				Control tmpControl = this.Page.LoadControl(RowTemplate);
				if (tmpControl is BaseGridTemplate)
				{
					(tmpControl as BaseGridTemplate).ListControl = this;
				}

				return tmpControl as ITemplate;
			}
			return null;

			#endregion
		}
		private void DataBoundControlItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			// Header, footer, separator and other item types receive no row template.
			if (e.Item.ItemType == System.Web.UI.WebControls.ListItemType.Item || e.Item.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)
			{
				ITemplate template = LoadRowTemplate(e.Item);
				if (template != null)
				{
					template.InstantiateIn(e.Item);
				}
			}
		}

		#region Abstract Members
		protected abstract talnerex.Portal.UI.Controls.PagedDataList GetDataBoundControl();
		#endregion

	}
}
