/*
 * Keeps, for one object type, the list of attribute Guids offered to client scripts. The list is
 * stored in the type's meta info as a counter key plus numbered chunk keys, each holding
 * comma-separated Guids. Reading walks chunks 1 to the counter and parses their Guids.
 * LoadFromMetaInfo keeps only attributes the schema reader knows and caches the list, while
 * GetFromMetaInfo keeps every non-empty Guid and caches nothing. SaveToMetaInfo compares the
 * cached list with the stored one and, if they differ, replaces the chunk keys and the counter
 * through the schema builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs
{
	[Serializable]
	public class AvailableJScriptAttributes
	{
		private static ResHelper _res = GRM.GetHelper(typeof(AvailableJScriptAttributes));

		private Guid _typeID;
		private List<Guid> _attributes;
		/// <summary>
		/// Number of chunk keys last read by LoadFromMetaInfo or last written by SaveToMetaInfo.
		/// </summary>
		private int _clasters;

		public AvailableJScriptAttributes(Guid typeID)
		{
			this._typeID = typeID;
		}

		/// <summary>
		/// Returns the cached list; when none is cached yet it loads from meta info, which also
		/// fills the cache.
		/// </summary>
		public List<Guid> JScriptAttributes
		{
			get
			{
				if (_attributes != null)
				{
					return _attributes;
				}
				else
					return LoadFromMetaInfo();
			}
			set
			{
				_attributes = value;
			}
		}
		/// <summary>
		/// returns the List of available jscript attributes
		/// if no Attributes are found an empty list will be returned
		/// </summary>
		/// <returns>Guid's of the attributes</returns>
		public List<Guid> LoadFromMetaInfo()
		{
			if (!SPSDataEngineSchemaReader.TypeExists(_typeID))
			{
				throw new Exception(_res.GetTypeString("SelectedTypeNotFound"));
			}

			ObjectType ot = SPSDataEngineSchemaReader.ObjectTypes[_typeID];
			if (ot.MetaInfo.ContainsKey("AvailableJScriptAttrCounter"))
			{
				// A missing or unparsable counter gives 0, so no chunk is read and the list stays
				// empty.
				this._clasters = ConvertHelper.ParseInt(ot.MetaInfo["AvailableJScriptAttrCounter"].Value, 0);
			}
			else
			{
				this._clasters = 0;
			}

			string metaValue = string.Empty;

			_attributes = new List<Guid>();
			for (int i = 1; i <= this._clasters; i++)
			{
				string metaKey = string.Format("AvailableJScriptAttr_{0}", i);
				if (ot.MetaInfo.ContainsKey(metaKey) && !string.IsNullOrEmpty(ot.MetaInfo[metaKey].Value))
				{
					metaValue = ot.MetaInfo[metaKey].Value;
				}

				if (string.IsNullOrEmpty(metaValue))
				{
					continue;
				}

				string[] attr = metaValue.Split(',');
				foreach (string guidAttr in attr)
				{
					Guid attrGuid = ConvertHelper.ParseGuid(guidAttr, Guid.Empty);
					// Guids that parse but name no attribute in the schema reader are dropped.
					if (attrGuid != Guid.Empty && SPSDataEngineSchemaReader.GetReaderAttribute(attrGuid) != null)
					{
						_attributes.Add(ConvertHelper.ParseGuid(guidAttr, Guid.Empty));
					}
				}
			}
			return _attributes;
		}
		/// <summary>
		/// Same walk over the chunk keys, but it keeps every non-empty Guid without checking the
		/// schema and returns a fresh list without touching the cache; SaveToMetaInfo uses it as
		/// the stored state.
		/// </summary>
		public List<Guid> GetFromMetaInfo()
		{
			if (!SPSDataEngineSchemaReader.TypeExists(_typeID))
			{
				throw new Exception(_res.GetTypeString("SelectedTypeNotFound"));
			}

			int _clasters;
			ObjectType ot = SPSDataEngineSchemaReader.ObjectTypes[_typeID];
			if (ot.MetaInfo.ContainsKey("AvailableJScriptAttrCounter"))
			{
				_clasters = ConvertHelper.ParseInt(ot.MetaInfo["AvailableJScriptAttrCounter"].Value, 0);
			}
			else
			{
				_clasters = 0;
			}

			string metaValue = string.Empty;

			List<Guid> attributes = new List<Guid>();
			for (int i = 1; i <= _clasters; i++)
			{
				string metaKey = string.Format("AvailableJScriptAttr_{0}", i);
				if (ot.MetaInfo.ContainsKey(metaKey) && !string.IsNullOrEmpty(ot.MetaInfo[metaKey].Value))
				{
					metaValue = ot.MetaInfo[metaKey].Value;
				}

				if (string.IsNullOrEmpty(metaValue))
				{
					continue;
				}

				string[] attr = metaValue.Split(',');
				foreach (string guidAttr in attr)
				{
					Guid attrGuid = ConvertHelper.ParseGuid(guidAttr, Guid.Empty);
					if (attrGuid != Guid.Empty)
					{
						attributes.Add(ConvertHelper.ParseGuid(guidAttr, Guid.Empty));
					}
				}
			}
			return attributes;
		}
		public void SaveToMetaInfo()
		{
			SchemaBuilder schemaBuilder = SPSDataEngine.Instance().GetSchemaBuilder();
			SPSType spsType = schemaBuilder.Types[_typeID];
			ObjectType objectType = SPSDataEngineSchemaReader.ObjectTypes[_typeID];

			if (spsType == null)
			{
				throw new Exception(_res.GetTypeString("SelectedTypeNotFound"));
			}

			// Stored Guids for attributes the schema no longer knows are absent from the cached
			// list, so they count as a change and force a rewrite.
			if (!IsAttributesMetaInfoChanged(this.JScriptAttributes.ToList(), this.GetFromMetaInfo()))
			{
				return;
			}

			if (objectType.MetaInfo.ContainsKey("AvailableJScriptAttrCounter"))
			{
				// Taking the larger count makes removal reach every chunk key, whether counted by
				// this instance or by the stored counter.
				this._clasters = Math.Max(this._clasters, ConvertHelper.ParseInt(objectType.MetaInfo["AvailableJScriptAttrCounter"].Value, 0));
			}

			// reset all existing entries
			for (int i = 1; i <= this._clasters; i++)
			{
				string metaKey = string.Format("AvailableJScriptAttr_{0}", i);
				if (spsType.SPSMetaInfo.Contains(metaKey))
				{
					spsType.SPSMetaInfo.Remove(metaKey);
				}
			}
			this._clasters = 0;

			int clasters = 1;
			string metaValue = string.Empty;
			bool first = true;

			if (this._attributes != null)
			{
				foreach (Guid key in this.JScriptAttributes)
				{
					if (first)
					{
						first = false;
						metaValue += key.ToString();
					}
					else
					{
						metaValue = string.Format("{0},{1}", metaValue, key);
					}

					// Each Guid adds 37 characters with its comma, so a chunk passes 980 at the
					// 27th Guid (27 × 37 − 1 = 998) and is written; 60 Guids give chunks of 27, 27
					// and 6.
					if (metaValue.Length > 980)
					{
						string newKey = string.Format("AvailableJScriptAttr_{0}", clasters++);
						spsType.SPSMetaInfo.Add(newKey, metaValue);
						metaValue = string.Empty;
						first = true;
					}
				}
				if (!string.IsNullOrEmpty(metaValue))
				{
					string newKey = string.Format("AvailableJScriptAttr_{0}", clasters++);
					spsType.SPSMetaInfo.Add(newKey, metaValue);
					metaValue = string.Empty;
				}
				// The chunk number runs one ahead of the last key written: three chunks leave 4,
				// stored as 3; no attributes leave 1, stored as 0.
				clasters--;
			}

			if (spsType.SPSMetaInfo.Contains("AvailableJScriptAttrCounter"))
			{
				spsType.SPSMetaInfo.Remove("AvailableJScriptAttrCounter");
			}

			spsType.SPSMetaInfo.Add("AvailableJScriptAttrCounter", clasters.ToString());
			this._clasters = clasters;
		}

		/// <summary>
		/// Treats the lists as equal when their counts match and each contains every element of the
		/// other, ignoring order; [A,A,B] and [A,B,B] count as unchanged.
		/// </summary>
		private bool IsAttributesMetaInfoChanged(List<Guid> currentList, List<Guid> prevList)
		{
			// Compare the amount of elements
			if (currentList.Count != prevList.Count)
			{
				return true;
			}
			foreach (Guid g in prevList)
			{
				if (!currentList.Contains(g))
				{
					return true;
				}
			}

			foreach (Guid g in currentList)
			{
				if (!prevList.Contains(g))
				{
					return true;
				}
			}
			return false;
		}
	}
}
