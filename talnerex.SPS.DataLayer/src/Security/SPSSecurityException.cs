namespace talnerex.SPS.DataLayer.Security
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Raised when the data layer refuses an access for security reasons.
	/// </summary>
	[Serializable]
	public class SPSSecurityException : SPSDataEngineException
	{
		internal SPSSecurityException(Type resourceType , string key , params object[] args) : base (resourceType , key , args)
		{
		}

		internal SPSSecurityException(Type resourceType , string key) : base (resourceType , key)
		{
		}

		protected SPSSecurityException(SerializationInfo info , StreamingContext context) : base (info , context)
		{
		}
	}
}
