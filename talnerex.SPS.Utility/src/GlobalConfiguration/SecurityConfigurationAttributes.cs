/*
 * Loads security, session, account-lock and SAML2 settings from the first row of the security
 * configuration class into private fields read by properties. Most values pass through `Result<T>`
 * wrappers from the row helpers, each with a fallback default. The SAML2 strings and URIs are
 * instead normalized so that blank text becomes null. `Reload` also builds a table of HTML-encoded
 * login button titles, keyed by LCID, from a second per-culture request. It sets `IsInitialized`
 * only after every step succeeds, so an exception from the data load, URI parsing or localization
 * leaves the flag unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HtmlAgilityPack;
using Valnonex.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.Security;
using Logger = talnerex.SPS.Instrumentation.Logger;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	public sealed class SecurityConfigurationAttributes : BaseConfigurationAttributes
	{
		private const string GlobalConfigurationSecurityClassName = "SPSGlobalConfigurationClassSecurity";
		/// <summary>
		/// This table holds one row per culture, read by `LoadLocalizations` alongside the main
		/// class table.
		/// </summary>
		private const string GlobalConfigurationSecurityClassCiName = "SPSGlobalConfigurationClassSecurity-CI";
		/// <summary>
		/// Shared by the main row read and the localization request, so the exact column name
		/// matters in both places.
		/// </summary>
		private const string Saml2ButtonTitleColumnName = "Saml2LoginButtonTitel";
		private Result<PageEmbeddabilityType> _pagesEmbeddability;
		private Result<string> _pagesEmbeddabilityAllowedOrigin;
		private Result<string> _imageUploadFileTypes;
		private Result<int> _sessionLifetime;
		private Result<bool> _enableSessionLifetime;
		private Result<bool> _securityLockAccountsOn;
		private Result<bool> _securityAutoUnlockAccountsOn;
		private Result<int> _lockAccountAttempts;
		private Result<int> _unlockAccountAutomatically;
		private Result<int> _additionalLoginDelay;
		private Result<Guid> _registeredUsersDomain;
		private Result<bool> _allowUserRegistration;
		private Result<bool> _captchaEnabled;
		private Result<bool> _ssoEnabled;
		private Result<bool> _idpLogoutDisabled;
		private Result<bool> _ntlmEnabled;
		private Result<bool> _useNewRedirectURL;
		private Result<bool> _saml2Enabled;
		private string _serviceProviderIssuer;
		private string _identityProviderId;
		private Uri _ssoSignOnEndpoint;
		private Uri _ssoSignOutEndpoint;
		private string _identityProviderCertificate;
		private Result<int> _nameIdPolicy;
		private Result<int> _nameIdAllowCreate;
		private string _defaultButtonTitle;
		private Result<bool> _idpLogoutSign;
		private Result<bool> _idpLoginSign;
		/// <summary>
		/// Maps each LCID to its HTML-encoded button title. It is replaced wholesale on each
		/// `Reload`.
		/// </summary>
		private Dictionary<int, string> _localizations;

		public SecurityConfigurationAttributes() : base(GlobalConfigurationSecurityClassName)
		{
		}

		public PageEmbeddabilityType PagesEmbeddability => this._pagesEmbeddability.Value;

		public string PagesEmbeddabilityAllowedOrigin => this._pagesEmbeddabilityAllowedOrigin.Value;

		public string ImageUploadFileTypes => this._imageUploadFileTypes.Value;

		public int SessionLifetime => this._sessionLifetime.Value;

		public bool EnableSessionLifetime => this._enableSessionLifetime.Value;

		public bool SecurityLockAccountsOn => this._securityLockAccountsOn.Value;

		public bool SecurityAutoUnlockAccountsOn => this._securityAutoUnlockAccountsOn.Value;

		public int LockAccountAttempts => this._lockAccountAttempts.Value;

		public int UnlockAccountAutomatically => this._unlockAccountAutomatically.Value;

		public Guid RegisteredUsersDomain => this._registeredUsersDomain.Value;

		public bool AllowUserRegistration => this._allowUserRegistration.Value;

		public int AdditionalLoginDelay => this._additionalLoginDelay.Value;

		public bool CaptchaEnabled => this._captchaEnabled.Value;

		public bool SsoEnabled => this._ssoEnabled.Value;

		public bool IdpLogoutDisabled => this._idpLogoutDisabled.Value;

		public bool NtlmEnabled => this._ntlmEnabled.Value;

		public bool UseNewRedirectURL => _useNewRedirectURL.Value;

		/// <summary>
		/// Returns `Guid.Empty` regardless of loaded data. The loaded "Domain" column is exposed
		/// through `RegisteredUsersDomain` instead.
		/// </summary>
		public Guid DomainNewRegisteredUsers => Guid.Empty;

		public bool Saml2Enabled => this._saml2Enabled.Value;

		public string ServiceProviderIssuer => this._serviceProviderIssuer;

		public string IdentityProviderId => this._identityProviderId;

		public Uri SsoSignOnEndpoint => this._ssoSignOnEndpoint;

		public Uri SsoSignOutEndpoint => this._ssoSignOutEndpoint;

		public string IdentityProviderCertificate => this._identityProviderCertificate;

		public int NameIdPolicy => this._nameIdPolicy.Value;

		public int NameIdAllowCreate => this._nameIdAllowCreate.Value;

		public string DefaultSaml2ButtonTitle => this._defaultButtonTitle;

		public Dictionary<int, string> AvailableSaml2ButtonTitles => this._localizations;

		public bool IdpLogoutSign => this._idpLogoutSign.Value;

		public bool IdpLoginSign => this._idpLoginSign.Value;

		public override void Reload()
		{
			// `LoadDataTable` comes from the base class. `Rows[0]` throws if the table is empty,
			// so at least one row is required.
			var table = this.LoadDataTable();
			var row = table.Rows[0];
			this._imageUploadFileTypes = row.GetString("ImageUploadFileTypes", string.Empty);
			// The integer is cast straight to the enum with no range check, so an undefined number
			// becomes an unnamed enum value.
			this._pagesEmbeddability = row.GetInt32("PagesEmbeddability", 0).ConvertTo(i => (PageEmbeddabilityType) i);
			this._pagesEmbeddabilityAllowedOrigin = row.GetString("PagesEmbeddabilityAllowedOrigin", string.Empty);
			this._enableSessionLifetime = row.GetBoolean("EnableSessionLifetime", false);
			this._sessionLifetime = row.GetInt32("SessionLifetime", 23);
			this._securityLockAccountsOn = row.GetBoolean("SecurityLockAccountsOn", false);
			this._securityAutoUnlockAccountsOn = row.GetBoolean("SecurityAutoUnlockAccountsOn", false);
			this._lockAccountAttempts = row.GetInt32("LockAccountAttempts", -1);
			this._additionalLoginDelay = row.GetInt32("AdditionalLoginDelay", 0);
			this._unlockAccountAutomatically = row.GetInt32("UnlockAccountAutomatically", -1);
			this._registeredUsersDomain = row.GetGuid("Domain", Guid.Empty);
			this._allowUserRegistration = row.GetBoolean("AllowUserRegistration", false);
			this._captchaEnabled = row.GetBoolean("ActivateCaptcha", false);
			this._ssoEnabled = row.GetBoolean("SSOEnabled", false);
			this._idpLogoutDisabled = row.GetBoolean("Saml2LogoutDisabled", false);
			this._ntlmEnabled = row.GetBoolean("NtlmEnabled", false);
			this._useNewRedirectURL = row.GetBoolean("UseNewRedirectURL", false);
			this._saml2Enabled = row.GetBoolean("Saml2Enabled", false);
			// Blank or whitespace values become null, so callers can test for null instead of an
			// empty string.
			this._serviceProviderIssuer = ConsiderEmptyOrWhitespaceAsNull(row.GetString("Saml2SpIssuer", null).Value);
			this._identityProviderId = ConsiderEmptyOrWhitespaceAsNull(row.GetString("Saml2IdpIssuer", null).Value);
			// Blank text gives null, but any other text that is not an absolute URI makes `new
			// Uri` throw `UriFormatException`, which aborts the reload.
			this._ssoSignOnEndpoint = ConstructUri(row.GetString("Saml2SingleSignOnUri", null).Value);
			this._ssoSignOutEndpoint = ConstructUri(row.GetString("Saml2SingleSignOutUri", null).Value);
			this._identityProviderCertificate = ConsiderEmptyOrWhitespaceAsNull(row.GetString("Saml2CertPublicKey", null).Value);
			this._nameIdPolicy = row.GetInt32("SAML2NameIdPolicy", 0);
			this._nameIdAllowCreate = row.GetInt32("SAML2NameIdAllowCreate", 0);
			this._defaultButtonTitle = ConsiderEmptyOrWhitespaceAsNull(row.GetString(Saml2ButtonTitleColumnName, null).Value);
			this._idpLogoutSign = row.GetBoolean("Saml2LogoutSign", false);
			this._idpLoginSign = row.GetBoolean("Saml2LoginSign", false);
			// Unwraps each `Result<string>` into a plain string for the public dictionary.
			this._localizations = this.LoadLocalizations().ToDictionary(x => x.Key, x => x.Value.Value);
			this.IsInitialized = true;
		}

		/// <summary>
		/// Runs inside `SpsBizLogicSecurityContext` and requests only the button title column, with
		/// all cultures included. The main-culture value is stored under key 9. Each per-culture
		/// row then adds its own LCID, except LCID 9 and any LCID already present, so the first row
		/// for a culture wins. Any failure is logged and rethrown, so `Reload` fails as well.
		/// </summary>
		private Dictionary<int, Result<string>> LoadLocalizations()
		{
			var values = new Dictionary<int, Result<string>>();

			using (new SpsBizLogicSecurityContext())
			{
				try
				{
					var request = new FragmentRequestBase(GlobalConfigurationSecurityClassName, ColumnSelectOption.NulledFieldList, Saml2ButtonTitleColumnName);
					request.AddExtension(new FragmentRequestExtensionLanguage { GetAllCultures = true });
					request.Load();

					var mainCultureTable = request.DataSet.Tables[GlobalConfigurationSecurityClassName];
					// The main table's title is stored under key 9 ahead of the per-culture rows,
					// so it takes precedence over a culture row with LCID 9.
					values.Add(9, mainCultureTable.Rows[0].GetString(Saml2ButtonTitleColumnName, String.Empty).ConvertTo(HtmlEncoder.HtmlEncode));

					foreach (DataRow row in request.DataSet.Tables[GlobalConfigurationSecurityClassCiName].Rows)
					{
						var lcid = ConvertHelper.ParseInt(row["LCID"]);
						if (9 == lcid)
						{
							continue;
						}

						// For example, two rows with LCID 7 keep only the first title.
						if (values.ContainsKey(lcid))
						{
							// we have solemnly avoid to create a valid localization for the same culture
							continue;
						}

						values.Add(lcid, row.GetString(Saml2ButtonTitleColumnName, String.Empty).ConvertTo(HtmlEncoder.HtmlEncode));
					}
				}
				catch (Exception ex)
				{
					// Logs the failure and rethrows it, so the caller still sees the exception
					// with its stack intact.
					Logger.Error(ex);
					throw;
				}
			}

			return values;
		}

		/// <summary>
		/// Shared by the SAML2 fields so that blank values become null.
		/// </summary>
		private static string ConsiderEmptyOrWhitespaceAsNull(string intup) =>
			string.IsNullOrWhiteSpace(intup) ? null : intup;

		private static Uri ConstructUri(string rawUri) =>
			(string.IsNullOrWhiteSpace(rawUri)) ? null : new Uri(rawUri);
	}
}
