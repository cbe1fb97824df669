/*
 * Describes an application by id, name, title and icon, with its four templates held as strings,
 * whereas ApplicationConfiguration carries the same templates as byte arrays.
 */
namespace Valnonex.Contracts.Platform.Shell
{
	#region

	using System;
	using System.Runtime.Serialization;

	#endregion

	[Serializable]
	[DataContract]
	public class ApplicationDetails
	{
		#region Public Properties

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public string Icon { get; set; }

		[DataMember]
		public string ItemDetailsTemplate { get; set; }

		[DataMember]
		public string ItemTemplate { get; set; }

		[DataMember]
		public string CollectionItemTemplate { get; set; }

		[DataMember]
		public string CategoryTemplate { get; set; }

		#endregion
	}
}
