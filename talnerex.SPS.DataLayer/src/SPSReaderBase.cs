/*
 * Shared base for the reader types. It holds one schema object passed in at construction and
 * exposes its ID, name, description, internal flag, display names and meta info read-only.
 * Subclasses reach the object through InternalObject and cast it to their own schema type.
 */
using System;
using System.Globalization;


using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer
{
	public abstract class SPSReaderBase
	{
		private readonly BasicSchemaPublicClass internalObject;

		internal SPSReaderBase(BasicSchemaPublicClass internalObject)
		{
			this.internalObject = internalObject;
		}

		public Guid ID
		{
			get
			{
				return internalObject.ID;
			}
		}

		public string Name
		{
			get
			{
				return internalObject.Name;
			}
		}

		public string Description
		{
			get
			{
				return internalObject.Description;
			}
		}

        public string GetDescription(CultureInfo key)
        {
            if (key == null) throw new ArgumentNullException("key");
            return internalObject.Description;
        }

        /// <summary>
        /// True for any IsSchemaObject value other than NotInternal.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                if (internalObject.IsSchemaObject != InternalType.NotInternal)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// SPSDataEngine first maps the culture's LCID to the LCID that display names are stored
        /// under, and the display name is then looked up with that one.
        /// </summary>
        public string CultureInfo(CultureInfo key)
        {
            if (key == null) throw new ArgumentNullException("key");
            return internalObject.GetDisplayName(SPSDataEngine.Instance().GetLcidUsedToStore(key.LCID));
        }

        /// <summary>
        /// Without a culture argument, the object's current-culture display name is used.
        /// </summary>
        public string CultureInfo()
        {
            return internalObject.CurrentCultureDisplayName;
        }

        /// <summary>
        /// Returns null for a key missing from MetaInfo, otherwise the Value of that entry.
        /// </summary>
        public string MetaInfo(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (internalObject.MetaInfo.ContainsKey(key))
                return internalObject.MetaInfo[key].Value;
            else
                return null;
        }

        internal BasicSchemaPublicClass InternalObject
        {
            get { return internalObject; }
        }
    }
}
