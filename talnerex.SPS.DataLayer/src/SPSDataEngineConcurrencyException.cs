namespace talnerex.SPS.DataLayer
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// Represents concurrency exceptions which can occur in the data engine.
    /// </summary>	
	[Serializable]
	public class SPSDataEngineConcurrencyException : ApplicationException
    {
        #region Constructors

        /// <summary>
        /// Apart from deserialization, messages always come from resources, since no constructor
        /// takes a raw message.
        /// </summary>
        internal SPSDataEngineConcurrencyException(Type resourceType, Exception innerException, string key, params object[] args) : base(ResourceHelper.GetString(resourceType, key, args), innerException)
		{
		}

		internal SPSDataEngineConcurrencyException(Type resourceType , string key , params object[] args) : base (ResourceHelper.GetString(resourceType , key , args))
        {
        }

		/// <summary>
		/// A key-only call binds here rather than to the params overload, so no formatting
		/// arguments are passed.
		/// </summary>
		internal SPSDataEngineConcurrencyException(Type resourceType , string key) : base (ResourceHelper.GetString(resourceType , key))
        {
        }

		/// <summary>
		/// Creates a new instance of a SPSDataEngineConcurrencyException using serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SPSDataEngineConcurrencyException(SerializationInfo info , StreamingContext context) : base (info , context)
		{
		}
		#endregion
	}
}
