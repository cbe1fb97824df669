#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace talnerex.SPS.Utility.Wizards
{
	/// <summary>
	/// Contains a list of panel definitions that comprise the navigation schema.
	/// </summary>
	public class NavigationMap : IEnumerable
	{
		private List<NavigationItem> _items;
		/// <summary>
		/// Maps each item's key to its position in _items. Both collections must grow together.
		/// Nothing here removes items, so the stored positions stay valid.
		/// </summary>
		private Dictionary<object, int> _keys;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="NavigationMap">NavigationMap</see> class.
		/// </summary>
		public NavigationMap()
		{
			_items = new List<NavigationItem>();
			_keys = new Dictionary<object, int>();
		}

		#region Count Property

		/// <summary>
		/// Gets the number of items in the navigation map.
		/// </summary>
		public int Count
		{
			get
			{
				return _items.Count;
			}
		}
		#endregion

		/// <summary>
		/// Adds a new item to the navigation map.
		/// </summary>
		public void AddItem(NavigationItem item)
		{
			// A duplicate key throws before anything is added, so the list and the dictionary stay
			// in step. A null key throws from the dictionary.
			if (_keys.ContainsKey(item.ItemKey))
			{
				throw new Exception(string.Format("Navigation item with the specified key '{0}' already exists!", item.ItemKey));
			}
			
			_items.Add(item);
			// The index is the item's position in the list; for example, the third item added gets
			// 2.
			item.SetIndex(_items.Count - 1);

			_keys.Add(item.ItemKey, _items.Count - 1);
		}

		/// <summary>
		/// Adds a new item to the navigation map.
		/// </summary>
		public NavigationItem AddItem(Type controlType, object itemKey)
		{
            NavigationItem info = new NavigationItem(controlType, itemKey, null);
			this.AddItem(info);
			return info;
		}

		/// <summary>
		/// Adds a new item to the navigation map.
		/// </summary>
		public NavigationItem AddItem(Type controlType, object itemKey, bool skip)
		{
            NavigationItem info = new NavigationItem(controlType, itemKey, null);
			info.Skip = skip;
			this.AddItem(info);
			return info;
		}

		/// <summary>
		/// Adds a new item to the navigation map.
		/// </summary>
		public NavigationItem AddItem(Type controlType, object itemKey, object[] constructorArgs)
		{
			NavigationItem info = new NavigationItem(controlType, itemKey, constructorArgs);
			this.AddItem(info);
			return info;
		}

		/// <summary>
		/// Retrieves a panel information object at the specified index.
		/// </summary>
		public NavigationItem GetItem(int index)
		{
			return _items[index];
		}

		/// <summary>
		/// Retrieves a panel information object with the specified key.
		/// </summary>
		public NavigationItem GetItemByKey(object itemKey)
		{
			// An unknown key throws KeyNotFoundException rather than returning null.
			return GetItem(_keys[itemKey]);
		}

        /// <summary>
        /// Get the next visible (not hidden by flag: Skip) item.
        /// </summary>
        public NavigationItem GetNextVisibleItem(int curIndex, bool isForward)
        {
            NavigationItem item = null;

            if (isForward == true)
            {
                // A negative index means no page is current yet, so the search starts at the first
                // item.
                int start = curIndex < 0 ? 0 : (curIndex + 1);
                for (int i = start; i < _items.Count; i++)
                {
                    item = this.GetItem(i);

                    if (item.Skip == false)
                    {
                        break;
                    }
                    else
                    {
                        item = null;
                    }
                }
            }
            else
            {
                // At index 0 or below there is no earlier page, so the result is null.
                if (curIndex > 0)
                {
                    for (int i = (curIndex - 1); i >= 0; i--)
                    {
                        
                        item = this.GetItem(i);
                        if (item.Skip == false)
                        {
                            // Only the nearest visible earlier page counts. With pages 0 to 3,
                            // current 3, page 2 skipped and page 1 forbidding return, the result
                            // is null even if page 0 is visible.
                            if (item.ForbidReturn == true)
                                item = null;

                            break;
                        }
                        else
                        {
                            item = null;
                        }
                    }
                }
            }

            // Null when no allowed item exists in that direction.
            return item;
        }

		/// <summary>
		/// Provides for enumeration across the collection's members.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
