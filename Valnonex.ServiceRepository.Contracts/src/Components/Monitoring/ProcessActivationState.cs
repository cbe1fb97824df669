/*
 * Data contract states for process activation: Unknown as the default 0, then Active and Failed.
 */
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	[DataContract]
	public enum ProcessActivationState
	{
		[EnumMember]
		Unknown = 0,
		[EnumMember]
		Active = 1,
		[EnumMember]
		Failed = 2
	}
}
