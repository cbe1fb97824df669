/*
 * Pairs a value with its display text; it has no parameterless constructor, which
 * DataContractSerializer does not need.
 */
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	[DataContract]
	public class ObjectValue<T>
	{
		[DataMember]
		public T Value { get; set; }
		[DataMember]
		public string DisplayValue { get; set; }

		public ObjectValue(T value, string displayValue)
		{
			Value = value;
			DisplayValue = displayValue;
		}
	}
}
