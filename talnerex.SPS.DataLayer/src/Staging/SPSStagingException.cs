/*
 * Serializable staging exception built on ApplicationException; it can be restored after
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.DataLayer.Staging
{
	[Serializable]
	public class SPSStagingException : ApplicationException
	{
		/// <summary>
		/// Used by deserialization to rebuild the exception from stored data.
		/// </summary>
		protected SPSStagingException(SerializationInfo info, StreamingContext context) : base(info, context){}
	}

}
