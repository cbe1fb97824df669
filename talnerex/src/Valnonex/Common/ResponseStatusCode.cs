namespace Valnonex.Common
{
	[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[System.Runtime.Serialization.DataContract(Name = "ResponseStatusCode", Namespace = "http://schemas.datacontract.org/2004/07/Valnonex.Common")]
	public enum ResponseStatusCode : int
	{
		[System.Runtime.Serialization.EnumMember]
		Success = 0,

		[System.Runtime.Serialization.EnumMember]
		BadRequest = 1,

		[System.Runtime.Serialization.EnumMember]
		ServerError = 2,
	}
}
