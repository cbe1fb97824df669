/*
 * Provides the generic base for class helpers. Each helper carries a fixed name plus one attribute
 * collection and one relation collection, each created once per helper through its parameterless
 * constructor. AttributeCollection keeps attributes in insertion order and finds them by a linear
 * search on name, optionally also on exact runtime type. It applies a set of name/value changes to
 * an SPSObject by passing each change to the matching attribute's Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
	[ExcludeFromCodeCoverage]
    public abstract class ClassBaseHelper<TAttributeCollection, TRelationCollection>
		where TAttributeCollection : AttributeCollection, new()
		where TRelationCollection : RelationCollection, new()
	{
		private readonly string _name;
        private readonly TAttributeCollection _attributes = new TAttributeCollection();
        private readonly TRelationCollection _relations = new TRelationCollection();

		protected ClassBaseHelper(string name)
		{
			_name = name;
		}

	    public string Name
		{
			get { return _name; }
		}

		public TAttributeCollection Attributes
		{
			get { return _attributes; }
		}

		public TRelationCollection Relations
		{
			get { return _relations; }
		}	
	}

    [ExcludeFromCodeCoverage]
    public abstract class AttributeCollection : IEnumerable<AttributeBase>
	{
        protected readonly List<AttributeBase> _attributes = new List<AttributeBase>();

        protected AttributeCollection() {}

        public T GetAttribute<T>(string name) where T : AttributeBase
        {
            foreach(AttributeBase attribute in _attributes)
            {
                // The type match is exact, so subclasses of T are skipped:
                // GetAttribute<SoftwareStringAttribute>("Version") returns null, because that
                // attribute is a SoftwareVersionAttribute.
                if (attribute.GetType() == typeof(T))
                {
                    if (attribute.Name == name) return (T) attribute;
                }
            }

            // T is constrained to a class, so this returns null when nothing matches.
            return default(T);
        }

        public AttributeBase GetAttribute(string name)
        {
            foreach(AttributeBase attribute in _attributes)
            {
                if (attribute.Name == name) return attribute;
            }

            return null;
        }

        public void AddAttribute(AttributeBase attribute)
        {
            _attributes.Add(attribute);
        }

        public void UpdateAttributes(SPSObject spsObject, NameValueCollection changes)
        {
            // A null change set leaves the object untouched.
            if (changes == null)
            {
                return;
            }

            foreach (var nameValuePair in changes)
            {
                // Each key is looked up by name alone, whatever the attribute's type, and the
                // value is handed to that attribute's own Update logic.
                GetAttribute(nameValuePair.Key).Update(spsObject, nameValuePair.Value);
            }
        }

        public IEnumerator<AttributeBase> GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }
    }
}
