namespace talnerex.Portal.WebUI.Utility
{
	using System;

	/// <summary>
	/// A class that can be used to collect additional data inside an EventArgs class.
	/// </summary>
	/// <typeparam name="T">Type of the additional data to add.</typeparam>
	public sealed class EventArgs<T> : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EventArgs&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="data">The additional data.</param>
		public EventArgs(T data)
		{
			// The data is set once and cannot be changed afterwards.
			this.Data = data;
		}

		/// <summary>
		/// Gets the additional data.
		/// </summary>
		/// <value>The additional data.</value>
		public T Data
		{
			get;
		}
	}
}
