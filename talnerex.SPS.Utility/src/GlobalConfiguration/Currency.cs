/*
 * Holds one currency's id, code, name, symbol and image as values fixed at construction, exposed
 * through read-only properties with no setters.
 */
using System;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public sealed class Currency
    {
        /// <summary>
        /// Column aliases matching those ConfigurationAttributes uses when it queries currencies,
        /// such as CurID and CurCode.
        /// </summary>
        internal const string CurrencyIDKey = "CurID";
        internal const string CurrencyCodeKey = "CurCode";
        internal const string CurrencyNameKey = "CurName";
        internal const string CurrencySymbolKey = "CurSymbol";
        internal const string CurrencyImageKey = "CurImage";

        private Guid _id;
        private string _currencyCode;
        private string _currencyName;
        private string _currencySymbol;
        private string _currencyImage;

        /// <summary>
        /// Despite the Key suffix, the parameters carry values, in the order id, code, image, name,
        /// symbol; callers must keep this order, because the last four are all strings and a swap
        /// still compiles.
        /// </summary>
        internal Currency(Guid id, string codeKey, string imageKey, string nameKey, string symbolKey)
        {
            _id = id;
            _currencyCode = codeKey;
            _currencyImage = imageKey;
            _currencyName = nameKey;
            _currencySymbol = symbolKey;
        }

        public Guid ID
        {
            get
            {
                return _id;
            }
        }

        public string CurrencyCode
        {
            get
            {
                return _currencyCode;
            }
        }

        public string CurrencyName
        {
            get
            {
                return _currencyName;
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return _currencySymbol;
            }
        }

        public string CurrencyImage
        {
            get
            {
                return _currencyImage;
            }
        }
    }
}
