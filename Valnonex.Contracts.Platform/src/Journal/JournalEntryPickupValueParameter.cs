/*
 * A journal parameter holding an integer value together with a pickup class name; in XML both
 * become attributes, and the integer is written under the name value.
 */
namespace Valnonex.Contracts.Platform.Journal
{
	#region Using Directives

	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	#endregion Using Directives

	[DataContract]
	public class JournalEntryPickupValueParameter : JournalEntryParameterBase
	{
		#region Constructors and Destructors

		protected JournalEntryPickupValueParameter()
		{
		}

		public JournalEntryPickupValueParameter(string name, string pickupClassName, int pickupValue)
			: base(name)
		{
			this.PickupClassName = pickupClassName;
			this.PickupValue = pickupValue;
		}

		#endregion

		#region Public Properties

		[XmlAttribute("pickupClassName")]
		[DataMember]
		public string PickupClassName { get; set; }

		[XmlAttribute("value")]
		[DataMember]
		public int PickupValue { get; set; }

		#endregion
	}
}
