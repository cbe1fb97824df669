/*
 * Fills a drop-down from a pickup type through the items provider created by the base class. On
 * first load the base class calls FillPickupList, which passes SelectedGroup to the provider,
 * formats each item's text with DisplayFormat, adds an optional blank first item and reselects
 * SelectedGroup.
 */
using System;
using System.Web.UI.WebControls;
using talnerex.SPS.WebUI.Components.Utility;

namespace talnerex.SPS.WebUI.Components.Controls.DropDownLists
{
	public class CIMetaDropDown : DropDownPickupList
	{

		private string _selectedValue;
		private string _displayFormat = "{0}({1})";
		private bool _addDefaultItem = true;
		
		/// <summary>
		/// name that uniquely identifies a pickup type defined in db 
	   /// that will be used to fill the control
	   /// </summary>
		public string PickupTypeName
		{
			get
			{
				return PickupName;
			}
			set
			{
				PickupName = value;
			}
		}

		public string DisplayFormat
		{
			get
			{
				return _displayFormat;
			}
			set
			{
				_displayFormat = value;
			}
		}

		public string SelectedGroup
		{
			get
			{
				return _selectedValue;
			}
			set
			{
				_selectedValue = value;
			}
		}

		public bool AddDefaultItem
		{
			get
			{
				return _addDefaultItem;
			}
			set
			{
				_addDefaultItem = value;
			}
		}

		protected override void FillPickupList()
		{
			Items.Clear();
			ItemsProvider.Value = SelectedGroup;
			// With the default format, a row whose DisplayString is "Disk" and Value is "D1" is
			// shown as "Disk(D1)".
			ItemsProvider.DisplayNameDelegate = row => string.Format(_displayFormat, row["DisplayString"], row["Value"]);
			var list = ItemsProvider.ListItems;
			// The blank item's value is the empty Guid's text, and it is added only when the
			// provider returned at least one item.
			if (_addDefaultItem && list.Length > 0)
			{
				Items.Add(new ListItem(string.Empty, Guid.Empty.ToString()));
			}
			Items.AddRange(list);
			var item = Items.FindByValue(SelectedGroup);
			if(item != null)
			{
				item.Selected = true;
			}
		}
	}
}
