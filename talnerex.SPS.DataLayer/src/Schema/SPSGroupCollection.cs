using System;

namespace talnerex.SPS.DataLayer.Schema
{
	/// <summary>
	/// A typed collection for SPSGroup objects.
	/// </summary>
	/// <exception cref="System.ArgumentNullException">
	/// Any of the exceptions that are described in IList.Add is also
	/// thrown by SPSGroupCollection.Add.
	/// </exception>
	public sealed class SPSGroupCollection : SPSBaseCollection
	{
		#region "Constructor"

		internal SPSGroupCollection(talnerex.SPS.DataLayer.Schema.Internal.SchemaManager manager, SchemaBuilder builder) : base(manager, builder, false) { }

		#endregion

		/// <summary>
		/// Indexer for this collection.
		/// </summary>
		public SPSGroup this[Guid key]
		{
			get
			{
				// Unlike FromKey, this does no Contains check first.
				return (SPSGroup)Dictionary[key];
			}
		}

		/// <summary>
		/// Returns the SPSGroup with the given Guid key, otherwise null
		/// </summary>
		public SPSGroup FromKey(Guid key)
		{
			// The Contains check makes a missing key give null instead of going straight to the
			// bare Dictionary lookup.
			if(Contains(key))
				return (SPSGroup)Dictionary[key];
			else
				return null;
		}

		public SPSGroup FromName(string name)
		{
			// The "as" cast yields null instead of throwing when the matching entry is not an
			// SPSGroup.
			return this.InternalFromName(name) as SPSGroup;
		}

		/// <summary>
		/// Adds a SPSGroup object to the
		/// collection.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="System.ArgumentNullException">If the given value is null</exception>
		public void Add(SPSGroup value)
		{
			// Checked here so the caller gets an ArgumentNullException naming "value".
			if(value == null)
				throw new ArgumentNullException("value");
			base.Add(value);
		}

		/// <summary>
		/// Checks for existence of a SPSGroup object inside 
		/// collection.
		/// </summary>
		public bool ContainsValue(SPSGroup value)
		{
			return base.ContainsValue(value);
		}

		protected override void SpecialOnInsert(object objectKey, object objectValue)
		{
			
		}

		protected override void SpecialOnRemove(object objectKey, object objectValue)
		{
			
		}
	}
}
