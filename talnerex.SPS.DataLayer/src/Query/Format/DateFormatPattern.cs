/*
 * Models one element of a date format that a subclass turns into calls on an
 * IDateFormatExpressionBuilder, carrying the element's own leading-zero choice and an
 * invariant-culture flag.
 */
namespace talnerex.SPS.DataLayer.Query.Format
{
    internal abstract class DateFormatPattern
    {
        protected LeadingZero _useLeadingZero;
        protected bool _forceInvariantCulture;

        protected DateFormatPattern()
        {
            _useLeadingZero         = LeadingZero.DontCreate;
            _forceInvariantCulture  = false;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the culture flag is already false before
        /// the leading-zero choice is stored.
        /// </summary>
        protected DateFormatPattern(LeadingZero useLeadingZero)
            : this()
        {
            _useLeadingZero = useLeadingZero;
        }

        internal bool ForceInvariantCulture
        {
            get { return _forceInvariantCulture; }
            set { _forceInvariantCulture = value; }
        }

        public abstract void BuildExpression(IDateFormatExpressionBuilder builder);
    }
}
