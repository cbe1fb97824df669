/*
 * Pairs a text value with an integer Lcid; LocalizedString keeps an array of these.
 */
namespace Valnonex.Contracts.Platform.Localization
{
	#region

	using System.Runtime.Serialization;

	#endregion

	[DataContract]
	public class LanguageString
	{
		#region Public Properties

		[DataMember]
		public int Lcid { get; set; }

		[DataMember]
		public string Value { get; set; }

		#endregion
	}
}
