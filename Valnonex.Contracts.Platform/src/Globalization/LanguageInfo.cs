namespace Valnonex.Contracts.Platform.Globalization
{
	#region

	using System;
	using System.Globalization;

	#endregion

	/// <summary>
	/// A language offered by the installation: its culture (e.g. en-US), its neutral language
	/// (e.g. en), display name and flag images.
	/// </summary>
	public class LanguageInfo
	{
		#region Constructors and Destructors

		public LanguageInfo(Guid id, string cultureName, string languageName, string name, string flagImagePath)
		{
			ID = id;
			Culture = CultureInfo.GetCultureInfo(cultureName);
			Language = CultureInfo.GetCultureInfo(languageName);
			Name = name;
			FlagImagePath = flagImagePath;
		}

		#endregion

		#region Public Properties

		public Guid ID { get; private set; }

		public CultureInfo Culture { get; private set; }

		public CultureInfo Language { get; private set; }

		public string Name { get; private set; }

		public string FlagImagePath { get; private set; }

		public string LanguageFlagImagePath { get; set; }

		#endregion
	}
}
