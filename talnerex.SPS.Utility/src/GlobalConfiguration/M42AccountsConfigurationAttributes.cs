/*
 * Loads the account and single sign-on settings from the first row of the
 * "SPSGlobalConfigurationClassM42Accounts" class through a fragment request. Each column is parsed
 * with a fallback: empty strings, `Guid.Empty` or false. The properties are set only by `Reload`,
 * which sets `IsInitialized` last.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	public sealed class M42AccountsConfigurationAttributes : BaseConfigurationAttributes
	{
		private const string GlobalConfigurationFeedbackClassName = "SPSGlobalConfigurationClassM42Accounts";

		public M42AccountsConfigurationAttributes() : base(GlobalConfigurationFeedbackClassName)
		{
		}

		public Guid EnterpriseId { get; private set; }
		public string EnterpriseName { get; private set; }
		public string Token { get; private set; }
		public string Server { get; private set; }
		public bool SsoEnabled { get; private set; }
		public string SsoScope { get; private set; }
		public string SsoClientId { get; private set; }
		public string SsoClientSecret { get; private set; }

		public override void Reload()
		{
			FragmentRequestList request = new FragmentRequestList();
			request.Add(new FragmentRequestBase(GlobalConfigurationFeedbackClassName, ColumnSelectOption.Default));
			var fragmentRequestList = request;
			fragmentRequestList.Load();

			// Requires at least one row. An empty table makes `Rows[0]` throw
			// `IndexOutOfRangeException`, and then `IsInitialized` is never set.
			DataRow row = fragmentRequestList.ListDataSet.Tables[GlobalConfigurationFeedbackClassName].Rows[0];

			Server = ConvertHelper.ParseString(row["Server"], string.Empty);
			EnterpriseName = ConvertHelper.ParseString(row["EnterpriseName"], string.Empty);
			EnterpriseId = ConvertHelper.ParseGuid(row["EnterpriseId"], Guid.Empty);
			Token = ConvertHelper.ParseString(row["Token"], string.Empty);
			SsoEnabled = ConvertHelper.ParseBool(row["SsoEnabled"], false);
			SsoScope = ConvertHelper.ParseString(row["SsoScope"], string.Empty);
			SsoClientId = ConvertHelper.ParseString(row["SsoClientId"], string.Empty);
			SsoClientSecret = ConvertHelper.ParseString(row["SsoClientSecret"], string.Empty);

			IsInitialized = true;
		}
	}
}
