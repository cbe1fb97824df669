/*
 * Adapts an enumerator over ObjectAttribute items so that Current yields each item's
 * ReaderAttribute, while MoveNext and Reset pass straight to the wrapped enumerator.
 */
using System.Collections;

using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer
{
	public class SPSReaderAttributeEnumerator : IEnumerator
	{
		private readonly IEnumerator _attributeEnumerator;

		internal SPSReaderAttributeEnumerator(IEnumerator attributeEnumerator)
		{
			_attributeEnumerator = attributeEnumerator;
		}

		#region IEnumerator Members

		public void Reset()
		{
			_attributeEnumerator.Reset();
		}

		public object Current
		{
			get
			{
                object attribute = _attributeEnumerator.Current;
				if (attribute == null)
					return null;

                // A non-null item must be an ObjectAttribute, or this cast throws
                // InvalidCastException.
                return ((ObjectAttribute)attribute).ReaderAttribute;
            }
        }

        public bool MoveNext()
        {
            return _attributeEnumerator.MoveNext();
        }

        #endregion
    }
}
