#region Using directives

using System;

#endregion

namespace talnerex.SPS.Utility.Wizards
{
	/// <summary>
	/// Contains arguments that accompany the ButtonClicked event.
	/// </summary>
	public class ButtonClickedEventArgs : EventArgs
	{
		#region Data Members

		/// <summary>
		/// Starts false, so the click goes ahead unless a handler sets Cancel to true.
		/// </summary>
		private bool _cancel;
		private NavigationItem _currentItem;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ButtonClickedEventArgs">ButtonClickedEventArgs</see>
		/// class.
		/// </summary>
		internal ButtonClickedEventArgs(NavigationItem currentItem)
		{
			// Only this library can build these args, and the item is fixed here; handlers can
			// read it but not replace it.
			_currentItem = currentItem;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets whether or not the button click event should be cancelled
		/// and further processing in the class library skipped.
		/// </summary>
		/// <value>
		/// <b>true</b> if the button click event should be cancelled; otherwise
		/// <b>false</b>.
		/// </value>
		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="NavigationItem">NavigationItem</see>
		/// associated with the panel currently displayed.
		/// </summary>
		/// <value>
		/// The <see cref="NavigationItem">NavigationItem</see>instance
		/// associated with the control currently displayed.
		/// </value>
		public NavigationItem CurrentItem
		{
			get
			{
				return _currentItem;
			}
		}

		#endregion
	}
}
