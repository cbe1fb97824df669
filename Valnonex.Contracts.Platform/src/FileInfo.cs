/*
 * Data-contract base holding a file path and a description; AttachmentInfo derives from it, so
 * both members travel with every attachment.
 */
namespace Valnonex.Contracts.Platform
{
	#region

	using System.Runtime.Serialization;

	#endregion

	[DataContract]
	public class FileInfo
	{
		#region Public Properties

		[DataMember]
		public string Path { get; set; }

		[DataMember]
		public string Description { get; set; }

		#endregion
	}
}
