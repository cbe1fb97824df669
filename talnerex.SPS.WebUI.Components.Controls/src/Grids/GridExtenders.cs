/*
 * Provides RecordCollection, a dictionary that wraps a Hashtable, raises OnClear when cleared and
 * serializes its entries as parallel key and value arrays. It also provides RequestItem, which
 * exposes an object name, a where text and extra columns through the IRequest members.
 * RecordCollection shares the Hashtable it is built from rather than copying it, and converts to
 * and from Hashtable implicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data;
using System.Web;
using System.Runtime.Serialization;

using talnerex.SPS.BizLayer;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.WebUI.Components.Controls.Grids {
	[Serializable]
	public class RecordCollection : IDictionary, ISerializable, IDeserializationCallback, ICloneable {
		#region Private Fields
		private readonly Hashtable _records;
		private readonly SerializationInfo _serializationInfo;
		#endregion Private Fields

		#region Event OnClear
		public event System.EventHandler OnClear;

		#endregion Event OnClear

		#region Constructors
		public RecordCollection()
			: this(null) {
		}

		/// <summary>
		/// The given Hashtable is stored by reference, so changes made through either the
		/// collection or the table are seen by both. Null gets a new empty table.
		/// </summary>
		public RecordCollection(Hashtable hashtable) {
			_records = hashtable ?? new Hashtable();
			}

		/// <summary>
		/// Only keeps the SerializationInfo; the entries are added in OnDeserialization, once the
		/// key objects are fully deserialized and can be hashed.
		/// </summary>
		public RecordCollection(SerializationInfo info, StreamingContext context)
			: this() {
				_serializationInfo = info;
			}
		#endregion Constructors

		/// <summary>
		/// Null values keep their slot, so the keys and values arrays stay paired by index.
		/// </summary>
		private void CopyToArray(Array array, ICollection values) {
			int i = 0;
			foreach (object value in values) {
				array.SetValue(value, i++);
				}
			}

		#region IDictionary Members
		public Hashtable Records { get { return _records; } }

		public object this[object key] {
			get { return _records[key]; }
			set { _records[key] = value; }
			}

		public ICollection Keys { get { return _records.Keys; } }

		public ICollection Values { get { return _records.Values; } }

		public bool IsReadOnly { get { return _records.IsReadOnly; } }

		public bool IsFixedSize { get { return _records.IsFixedSize; } }

		public int Count { get { return _records.Count; } }

		public object SyncRoot { get { return _records.SyncRoot; } }

		public bool IsSynchronized { get { return _records.IsSynchronized; } }

		public bool Contains(object key) { return _records.Contains(key); }

		public bool ContainsKey(object key) { return _records.ContainsKey(key); }

		public bool ContainsValue(object value) { return _records.ContainsValue(value); }

		public void Add(object key, object value) { _records.Add(key, value); }

		/// <summary>
		/// Only Clear raises OnClear; Remove and the indexer setter do not.
		/// </summary>
		public void Clear() {
			_records.Clear();
			// rise event
			if(OnClear != null) OnClear(this, new EventArgs());
			}

		public IDictionaryEnumerator GetEnumerator() { return _records.GetEnumerator(); }

		public void Remove(object key) { _records.Remove(key); }
		#endregion IDictionary Members

		#region ICloneable Members
		/// <summary>
		/// Hashtable.Clone is shallow, so the copy has its own table but shares the same key and
		/// value objects.
		/// </summary>
		public object Clone() { return new RecordCollection(_records.Clone() as Hashtable); }
		#endregion ICloneable Members

		#region ISerializable Members
		/// <summary>
		/// A Hashtable enumerates Keys and Values in matching order, so index i of both arrays
		/// forms one entry.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			object[] keys = new object[Count];
			object[] values = new object[Count];
			CopyToArray(keys, Keys);
			CopyToArray(values, Values);

			info.AddValue("Keys", keys, typeof(object[]));
			info.AddValue("Values", values, typeof(object[]));
			}
		#endregion ISerializable Members

		#region ICollection Members
		public void CopyTo(Array array, int index) { _records.CopyTo(array, index); }
		#endregion ICollection Members

		#region IDeserializationCallback Members
		/// <summary>
		/// Does nothing for objects not created by the serialization constructor. Values is read by
		/// the same index as Keys, so both arrays must have the same length.
		/// </summary>
		public void OnDeserialization(object sender) {
			if(_serializationInfo == null) return;
			object[] keys = (object[])_serializationInfo.GetValue("Keys", typeof(object[]));
			object[] values = (object[])_serializationInfo.GetValue("Values", typeof(object[]));

			for(int i = 0; i < keys.Length; i++) {
				object key = keys[i];
				object value = values[i];
				if(keys[i] != null) _records[key] = value;
				}
			}
		#endregion IDeserializationCallback Members

		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		#endregion IEnumerable Members

		public static implicit operator Hashtable(RecordCollection value) {
			return value.Records;
			}

		/// <summary>
		/// Wraps the same Hashtable without copying it.
		/// </summary>
		public static implicit operator RecordCollection(Hashtable value) {
			return new RecordCollection(value);
			}
		}

	public class RequestItem : IRequest {
		private string _objectName = string.Empty;
    public string ObjectName {
			get { return _objectName; }
			set { _objectName = value; }
			}

		private string _where = string.Empty;
    public string Where {
			get { return _where; }
			set { _where = value; }
			}

		private string _additionalÑolumns = string.Empty;
    public string AdditionalÑolumns {
			get { return _additionalÑolumns; }
			set { _additionalÑolumns = value; }
			}

		/// <summary>
		/// AdditionalÑolumns keeps its empty-string default.
		/// </summary>
		public RequestItem(string objectName, string where) {
			_objectName = objectName;
			_where = where;
			}

		public RequestItem(string objectName, string where, string additionalÑolumns) {
			_objectName = objectName;
			_where = where;
			_additionalÑolumns = additionalÑolumns;
			}

		#region IRequest Members

		/// <summary>
		/// The IRequest members return the current values of the settable properties.
		/// </summary>
		public string SPSObjectName {
			get { return ObjectName; }
			}

		public string SPSWhere {
			get { return Where; }
			}

		public string SPSAdditionalColumns {
			get { return AdditionalÑolumns; }
			}
		#endregion
		}
	}
