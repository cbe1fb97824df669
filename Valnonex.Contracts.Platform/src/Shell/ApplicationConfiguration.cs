/*
 * Carries settings for one application: four templates as raw byte arrays and a search provider
 * given by assembly and type name. Each template and the search provider has its own Clear flag,
 * kept apart from the value, so a null value and a true flag are two separate states.
 */
namespace Valnonex.Contracts.Platform.Shell
{
	#region Using

	using System;
	using System.Runtime.Serialization;

	#endregion

	[Serializable]
	[DataContract]
	public class ApplicationConfiguration
	{
		#region Public Properties

		[DataMember]
		public Guid ApplicationId { get; set; }

		[DataMember]
		public byte[] ItemDetailsTemplate { get; set; }

		[DataMember]
		public bool ClearItemDetailsTemplate { get; set; }

		[DataMember]
		public byte[] ItemTemplate { get; set; }

		[DataMember]
		public bool ClearItemTemplate { get; set; }

		[DataMember]
		public byte[] CollectionItemTemplate { get; set; }

		[DataMember]
		public bool ClearCollectionItemTemplate { get; set; }

		[DataMember]
		public byte[] CategoryTemplate { get; set; }

		[DataMember]
		public bool ClearCategoryTemplate { get; set; }

		[DataMember]
		public string SearchProviderAssembly { get; set; }

		[DataMember]
		public string SearchProviderType { get; set; }

		[DataMember]
		public bool ClearSearchProvider { get; set; }

		#endregion
	}
}
