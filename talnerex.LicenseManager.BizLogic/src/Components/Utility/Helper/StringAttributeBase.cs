/*
 * Base for string-valued attributes that keeps a maximum length. It converts the value to text and
 * passes it through ConvertHelper.TruncateString with that length before the base AttributeBase
 * update writes it to the SPSObject.
 */
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using System.Diagnostics.CodeAnalysis;
using talnerex.SPS.DataLayer;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.Helper
{
    [ExcludeFromCodeCoverage]
    public abstract class StringAttributeBase : AttributeBase
    {
        /// <summary>
        /// Set once in the constructor and exposed through Length; it is the limit handed to
        /// TruncateString on every update.
        /// </summary>
        private readonly int _length;

        protected StringAttributeBase(string className, string name, int length)
            : base(className, name)
        {
            _length = length;
        }

        public int Length
        {
            get { return _length; }
        }

        public override void Update(SPSObject spsObject, object value)
        {
            // A null value throws here because ToString is called before truncation.
            base.Update(spsObject, ConvertHelper.TruncateString(value.ToString(), Length));
        }
    }
}
