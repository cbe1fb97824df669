/*
 * Keeps currencies in insertion order for enumeration, plus a dictionary keyed by currency code
 * for lookup; Add fills both.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    public class CurrencyCollection : IEnumerable<Currency>
    {

        private readonly List<Currency> _currencies = new List<Currency>();

        private readonly ConcurrentDictionary<string, Currency> _currencyDic = new ConcurrentDictionary<string, Currency>();

        public IEnumerator<Currency> GetEnumerator()
        {
            return _currencies.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(Currency currency)
        {
            // The update delegate returns the existing value, so for a repeated code lookup keeps
            // the first currency while the list still appends the new one.
            _currencyDic.AddOrUpdate(currency.CurrencyCode, currency, (code, value) => value);
            _currencies.Add(currency);
        }

        public Currency GetCurrencyByCode(string code)
        {
            // Returns null when no currency has this code.
            return _currencyDic.ContainsKey(code) ? _currencyDic[code] : null;
        }
    }
}
