using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.Common.Utility
{
    /// <summary>
    /// The currencies of the portal: the default one, the active ones (looked up by code or ID)
    /// and the exchange rates between them. Rates are read from the database's exchange rate
    /// function once per pair of codes and day and kept until the cache is cleared.
    /// </summary>
    public static class CurrencyHelper
    {
        private static readonly ConcurrentDictionary<string, ExchangeRateInfo> RatesCache = new ConcurrentDictionary<string, ExchangeRateInfo>(StringComparer.OrdinalIgnoreCase);

        public static Currency DefaultCurrency
        {
            get { return GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency; }
        }

        public static IEnumerable<Currency> ActiveCurrencies
        {
            get { return GlobalConfigurationProvider.Instance.GlobalConfiguration.ActiveCurrencies; }
        }

        /// <summary>
        /// The active currency with the given code; an unknown or empty code gives null, or an
        /// error when showErrorIfNotExists is set.
        /// </summary>
        public static Currency GetActiveCurrencyByCode(string currencyCode, bool showErrorIfNotExists = true)
        {
            Currency currency = string.IsNullOrEmpty(currencyCode) ? null : GlobalConfigurationProvider.Instance.GlobalConfiguration.ActiveCurrencies.GetCurrencyByCode(currencyCode);
            if (currency == null && showErrorIfNotExists)
            {
                throw new ArgumentException($"Currency '{currencyCode}' is not an active currency.", nameof(currencyCode));
            }
            return currency;
        }

        /// <summary>
        /// The currency the user prefers (the user's Currency) when it is active; else the default
        /// currency, as the portal session does for the current user.
        /// </summary>
        public static Currency GetUserCurrency(Guid userId)
        {
            string currencyCode = userId == Guid.Empty ? null : talnerex.SPS.DataLayer.DataReader.ClassReader.GetValue("SPSUserClassBase", userId, "Currency.CurrencyCode") as string;
            return GetActiveCurrencyByCode(currencyCode, false) ?? DefaultCurrency;
        }

        public static Currency GetActiveCurrencyById(Guid currencyId, bool showErrorIfNotExists = true)
        {
            Currency currency = ActiveCurrencies.FirstOrDefault(c => c.ID == currencyId);
            if (currency == null && showErrorIfNotExists)
            {
                throw new ArgumentException($"Currency '{currencyId}' is not an active currency.", nameof(currencyId));
            }
            return currency;
        }

        /// <summary>
        /// The rate that turns an amount in sourceCurrencyCode into targetCurrencyCode (1 for the
        /// same code or when either code is missing).
        /// </summary>
        public static ExchangeRateInfo GetCurrencyRate(string targetCurrencyCode, string sourceCurrencyCode)
        {
            DateTime today = DateTime.UtcNow.Date;
            if (string.IsNullOrEmpty(targetCurrencyCode) || string.IsNullOrEmpty(sourceCurrencyCode) ||
                string.Equals(targetCurrencyCode, sourceCurrencyCode, StringComparison.OrdinalIgnoreCase))
            {
                return new ExchangeRateInfo { Rate = decimal.One, Date = today };
            }

            string key = targetCurrencyCode + "|" + sourceCurrencyCode + "|" + today.ToString("yyyyMMdd");
            return RatesCache.GetOrAdd(key, k =>
            {
                object rate = DirectDbCommand.ExecuteScalar(command =>
                {
                    command.CommandText = "select dbo.GET_CurrencyExchangeRate(@target, @source, getdate())";
                    AddParameter(command, "@target", targetCurrencyCode);
                    AddParameter(command, "@source", sourceCurrencyCode);
                });
                // No rate for the pair gives 0, which callers take as "not converted".
                return new ExchangeRateInfo
                {
                    Rate = rate == null || rate is DBNull ? decimal.Zero : Convert.ToDecimal(rate),
                    Date = today
                };
            });
        }

        public static void ClearCurrencyRatesCache()
        {
            RatesCache.Clear();
        }

        private static void AddParameter(DbCommand command, string name, string value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
