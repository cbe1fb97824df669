namespace Valnonex.Contracts.Platform
{
	#region

	using System;
	using System.Runtime.Serialization;

	#endregion

	/// <summary>
	/// FileInfo resolves to this namespace's type, not System.IO.FileInfo.
	/// </summary>
	[DataContract]
	public class AttachmentInfo : FileInfo
	{
		#region Public Properties

		[DataMember]
		public Guid FileId { get; set; }

		[DataMember]
		public string Comment { get; set; }

		[DataMember]
		public string FileName { get; set; }

		/// <summary>
		/// Size of the file in bytes.
		/// </summary>
		[DataMember]
		public long Size { get; set; }

		/// <summary>
		/// Address the file is downloaded from.
		/// </summary>
		[DataMember]
		public string Url { get; set; }

		#endregion
	}
}
