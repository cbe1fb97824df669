/*
 * A text value plus per-language variants held as LanguageString entries; Localizations may be
 * null.
 */
namespace Valnonex.Contracts.Platform.Localization
{
	#region

	using System.Runtime.Serialization;

	#endregion

	[DataContract]
	public class LocalizedString
	{
		#region Public Properties

		[DataMember]
		public string Value { get; set; }

		[DataMember]
		public LanguageString[] Localizations { get; set; }

		#endregion
	}
}
