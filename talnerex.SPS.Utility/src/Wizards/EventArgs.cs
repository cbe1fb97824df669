#region Using directives

using System;

#endregion

namespace talnerex.SPS.Utility.Wizards
{
	/// <summary>
	/// Event arguments that carry a single value.
	/// </summary>
	public class EventArgs<T> : System.EventArgs
	{
		#region Data Members

		/// <summary>
		/// Value stays settable, so a handler can replace it and the code raising the event can
		/// read the new value back.
		/// </summary>
		private T _value;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the class with the specified value.
		/// </summary>
		public EventArgs(T value)
		{
			Value = value;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the value carried by the event.
		/// </summary>
		public T Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		#endregion
	}
}
