/*
 * Holds the alerting and mail-sending settings and exposes them as read-only properties, each
 * reading the `.Value` of a private `Result<T>` field. `Reload` does not query any data store: it
 * only fills every field with built-in defaults and then marks the instance initialized. The
 * static defaults work out a URL from the local host's DNS entry and a mail folder next to the
 * executing assembly's directory, creating that folder on demand. `CanSend` compares the
 * installation ID in the application settings with the one held in this instance.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using Valnonex.Common;
using talnerex.SPS.Instrumentation;
using SystemConfiguration = talnerex.SPS.Config.Provider;
using talnerex.SPS.DataLayer;
using log4net;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
	public sealed class AlertingConfiguration : BaseConfigurationAttributes, IAlertingConfiguration
	{
		/// <summary>
		/// These fields are assigned only in `AssignDefaultValues`, so every property returns
		/// whatever the last `Reload` put there.
		/// </summary>
		private Result<int> _maxThreads;
		private Result<bool> _enable;
		private Result<bool> _networkCredentials;
		private Result<Guid> _installationId;
		private Result<bool> _useSsl;
		private Result<bool> _recipientsSplitDomain;
		private Result<int> _skipThreshold;
		private Result<int> _recepients;
		private Result<string> _smtp;
		private Result<SendMode> _mode;
		private Result<string> _defaultSender;
		private Result<string> _folder;
		private Result<string> _suiteUuxUrl;
		private Result<string> _accountName;
		private Result<string> _accountPassword;
		private Result<bool> _integratedSecurity;
		private Result<bool> _useSmtpAuthentication;
		private Result<int> _sendingAttempts;
		private Result<int> _cleanupMails;
		private Result<Guid> _serviceConnectionId;

		public AlertingConfiguration() : base("SPSAlertingConfiguration")
		{
		}

		public string SuiteUuxUrl => _suiteUuxUrl.Value;

		public int MaxThreads => _maxThreads.Value;

		public int RecepientsInSingleMail => _recepients.Value;

		public int SkipThreshold => _skipThreshold.Value;

		public bool Enabled => _enable.Value;

		public bool UseNetworkCredentials => _networkCredentials.Value;

		public bool UseSSL => _useSsl.Value;

		public bool RecipientsSplitDomain => _recipientsSplitDomain.Value;

		public bool UseSmtpAuthentication => _useSmtpAuthentication.Value;

		public bool IntegratedSecurity => _integratedSecurity.Value;

		public string AccountPassword => _accountPassword.Value;

		public string AccountName => _accountName.Value;

		public string SMTPServer => _smtp.Value;

		public string DefaultSender => _defaultSender.Value;

		public string MailsFolder => _folder.Value;

		public SendMode Mode => _mode.Value;

		public int SendingAttempts => _sendingAttempts.Value;

		public int CleanupMails => _cleanupMails.Value;

		public string SuiteUuxUrlDefault => DefaultSuiteUuxUrl;

		public string MailsFolderDefault => DefaultMailsFolder;

		public Guid InstallationId => _installationId.Value;

		public Guid ServiceConnectionId => _serviceConnectionId.Value;

		/// <summary>
		/// Reads the installation ID from the settings. It throws when the setting is missing or
		/// blank, and `new Guid` throws `FormatException` for text that is not a GUID. It returns
		/// true only when the parsed ID equals the ID held in `_installationId`.
		/// </summary>
		public bool CanSend()
		{
			string installationId = Config.Provider.Settings["talnerex.SPS.BizLayer.Mail-installationID"];
			if (string.IsNullOrWhiteSpace(installationId))
			{
				throw new Exception("SPS.config talnerex.SPS.BizLayer.Mail-installationID attribute is empty or not found.");
			}

			Guid id = new Guid(installationId);

			return id == _installationId.Value;
		}

		/// <summary>
		/// Computed on each read, so every access performs a DNS lookup.
		/// </summary>
		public static string DefaultSuiteUuxUrl => GetDefaultSuiteUrl("wm");

		private static string GetDefaultSuiteUrl(string suffix)
		{
			var hostName = Dns.GetHostName();
			var iph = Dns.GetHostEntry(hostName);

			return "https://" + iph.HostName + "/" + suffix;
		}

		public static string DefaultMailsFolder
		{
			get
			{
				// Takes the parent of the directory holding the executing assembly and appends
				// "Alerting". For an assembly at X\bin\a.dll this gives X\Alerting. Every read
				// checks the file system and creates the folder if it is absent.
				string cuurentLocation = Assembly.GetExecutingAssembly().Location;
				string parentDirectory = Directory.GetParent(Path.GetDirectoryName(cuurentLocation)).FullName;
				string mailsLocation = Path.Combine(parentDirectory, "Alerting");

				if (!Directory.Exists(mailsLocation))
				{
					Directory.CreateDirectory(mailsLocation);
				}

				return mailsLocation;
			}
		}

		/// <summary>
		/// Defaults are assigned before `IsInitialized` is set, so readers never see the flag true
		/// with unassigned fields.
		/// </summary>
		public override void Reload()
		{
			AssignDefaultValues();
			IsInitialized = true;
		}

		private void AssignDefaultValues()
		{
			_maxThreads = 10;
			_enable = false;
			_networkCredentials = false;
			_useSmtpAuthentication = false;
			// A new sequential GUID is generated on every reload, so `InstallationId` changes each
			// time.
			_installationId = SequentialGuid.NewSqlGuid();
			_useSsl = false;
			_skipThreshold = 0;
			_recepients = 10;
			_smtp = "";
			_mode = SendMode.Send;
			_defaultSender = "support@mail.example";
			_folder = "";
			_sendingAttempts = 5;
			_cleanupMails = 0;
			// Triggers the DNS lookup, so `Reload` fails if host resolution throws.
			_suiteUuxUrl = DefaultSuiteUuxUrl;
			_serviceConnectionId = Guid.Empty;
		}
	}
}
