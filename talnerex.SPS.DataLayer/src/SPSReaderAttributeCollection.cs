/*
 * Wraps a SchemaClassTable of ObjectAttribute so that callers see SPSReaderAttribute objects. The
 * indexers look an attribute up by name or by Guid and return its ReaderAttribute, or null when it
 * is not found. Enumeration goes through SPSReaderAttributeEnumerator, which does the same
 * conversion item by item.
 */
using System;
using System.Collections;


using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;


namespace talnerex.SPS.DataLayer
{
	public class SPSReaderAttributeCollection : IEnumerable, System.Collections.Generic.IEnumerable<SPSReaderAttribute>
	{
		private readonly SchemaClassTable<ObjectAttribute> _objectAttributeTable;


		internal SPSReaderAttributeCollection(SchemaClassTable<ObjectAttribute> objectAttributeTable)
		{
			_objectAttributeTable = objectAttributeTable;
		}


		/// <summary>
		/// Returns null for an unknown name; a null name throws ArgumentNullException.
		/// </summary>
		public SPSReaderAttribute this[string name]
		{
			get
			{
                if (name == null) throw new ArgumentNullException("name");
                if (_objectAttributeTable.Contains(name))
                    return _objectAttributeTable[name].ReaderAttribute;
                else
                    return null;
			}
		}

        /// <summary>
        /// The Guid lookup has no null case; an unknown id gives null.
        /// </summary>
        public SPSReaderAttribute this[Guid id]
		{
			get
			{
                if (_objectAttributeTable.Contains(id))
                    return _objectAttributeTable[id].ReaderAttribute;
                else
                    return null;
			}
		}

		public bool Contains(string name)
		{
            if (name == null) throw new ArgumentNullException("name");
            return _objectAttributeTable.Contains(name);
		}

        public bool Contains(Guid id)
		{
            return _objectAttributeTable.Contains(id);
		}

		public int Count
		{
			get { return _objectAttributeTable.Count; }
		}

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the table through its non-generic IEnumerable, and the wrapper converts each
		/// item.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
            return new SPSReaderAttributeEnumerator(((IEnumerable)_objectAttributeTable).GetEnumerator());
        }

		/// <summary>
		/// The foreach over this binds to the public non-generic GetEnumerator, so each item passes
		/// through SPSReaderAttributeEnumerator and is then cast to SPSReaderAttribute.
		/// </summary>
		System.Collections.Generic.IEnumerator<SPSReaderAttribute> System.Collections.Generic.IEnumerable<SPSReaderAttribute>.GetEnumerator()
		{
			foreach (SPSReaderAttribute attribute in this)
				yield return attribute;
		}

		#endregion
	}
}
