using System;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.DropDownLists
{
	public class DropDownPickupList : DropDownList
	{
		private ListControlPickupItemsProvider _itemsProvider;

		protected bool IsPostBack
		{
			get { return GetViewStateValue<bool>("IsPostBack"); }
			set { SetViewStateValue("IsPostBack", value); }
		}

		protected ListControlPickupItemsProvider ItemsProvider => _itemsProvider;

		/// <summary>
		/// Text element of default first item with empty value
		/// </summary>
		/// <remarks>no default item if null</remarks>
		public string FirstElementText
		{
			get { return GetViewStateValue<string>("FirstElementText"); }
			set { SetViewStateValue("FirstElementText", value); }
		}

		public PickupSortType OrderBy
		{
			get { return GetViewStateValue<PickupSortType>("OrderBy"); }
			set { SetViewStateValue("OrderBy", value); }
		}

		/// <summary>
		/// name that uniquely identifies a pickup type defined in db 
		/// that will be used to fill the control
		/// </summary>
		public string PickupName
		{
			get { return GetViewStateValue<string>("PickupName"); }
			set { SetViewStateValue("PickupName", value); }
		}

		/// <summary>
		/// if last pickup type column will be used as values then value of this property should be unset or empty
		/// if value of specific column should be used as control items values then its name should be set as value of this property
		/// if there is no column with specified name then control value will remain unset (undefined)
		/// </summary>
		public string PickupValueAttributeName
		{
			get { return GetViewStateValue<string>("PickupValueAttributeName"); }
			set { SetViewStateValue("PickupValueAttributeName", value); }
		}

		public string WhereClause
		{
			get { return GetViewStateValue<string>("WhereClause"); }
			set { SetViewStateValue("WhereClause", value); }
		}

		public DropDownPickupList()
		{
			Width = Unit.Percentage(100);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			var valueAttributeName = PickupValueAttributeName;
			_itemsProvider = string.IsNullOrEmpty(valueAttributeName) ? new ListControlPickupItemsProvider(this, PickupName) : new ListControlPickupItemsProvider(this, PickupName, valueAttributeName);
			if (!IsPostBack)
			{
				IsPostBack = true;
				FillPickupList();
			}
		}

		protected virtual void FillPickupList()
		{
			Items.Clear();
			if (FirstElementText != null)
			{
				Items.Add(new ListItem(FirstElementText, "-1"));
			}

			_itemsProvider.Value = SelectedValue;
			_itemsProvider.WhereClause = WhereClause;
			_itemsProvider.SortType = OrderBy;

			Items.AddRange(_itemsProvider.ListItems);
		}

		private T GetViewStateValue<T>(string key)
		{
			return ViewState[key] is T ? (T)ViewState[key] : default(T);
		}

		private void SetViewStateValue<T>(string key, T value)
		{
			ViewState[key] = value;
		}
	}
}
