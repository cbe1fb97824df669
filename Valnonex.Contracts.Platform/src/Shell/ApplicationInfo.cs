/*
 * Minimal application record with id, path, title and icon; the lower-case property names are also
 * the data member names on the wire.
 */
namespace Valnonex.Contracts.Platform.Shell
{
	#region

	using System;
	using System.Runtime.Serialization;

	#endregion

	[Serializable]
	[DataContract]
	public class ApplicationInfo
	{
		#region Public Properties

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string path { get; set; }

		[DataMember]
		public string title { get; set; }

		[DataMember]
		public string icon { get; set; }

		#endregion
	}
}
