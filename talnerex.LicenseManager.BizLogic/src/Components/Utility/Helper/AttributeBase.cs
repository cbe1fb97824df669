/*
 * Reads, writes and compares one named attribute of an SPSObject, addressed by a class name and an
 * attribute name through the object's two-level indexer; subclasses may override all three
 * operations.
 */
using System.Diagnostics.CodeAnalysis;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
    [ExcludeFromCodeCoverage]
    public abstract class AttributeBase
    {
        private readonly string _className;
        private readonly string _name;

        protected AttributeBase(string className, string name)
        {
            _className = className;
            _name = name;
        }

        public string ClassName
        {
            get
            {
                return _className;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public virtual object GetValue(SPSObject spsObject)
        {
            // Indexes the class section first, then the attribute inside it.
            return spsObject[ClassName][Name];
        }

        public virtual void Update(SPSObject spsObject, object value)
        {
            spsObject[ClassName][Name] = value;
        }

        public virtual bool EqualTo(SPS.DataLayer.SPSObject spsObject, SPSObject equalObject)
        {
            // Goes through GetValue so overrides apply to both objects; a null first value throws.
            return GetValue(spsObject).Equals(GetValue(equalObject));
        }
    }
}
