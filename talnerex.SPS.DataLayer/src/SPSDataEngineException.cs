namespace talnerex.SPS.DataLayer
{
	#region Using Directives

	using System;
	using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// Represents exceptions which can occur in the data engine.
    /// </summary>	
	[Serializable]
	public class SPSDataEngineException : ApplicationException
	{
		#region Constructors

		/// <summary>
		/// Inner exception precedes the key because args must come last; an exception passed after
		/// the key becomes a format argument.
		/// </summary>
		internal SPSDataEngineException(Type resourceType , Exception innerException , string key , params object[] args) : base (ResourceHelper.GetString(resourceType , key , args) , innerException)
		{
		}

		internal SPSDataEngineException(Type resourceType , string key , params object[] args) : base (ResourceHelper.GetString(resourceType , key , args))
		{
		}

		/// <summary>
		/// Wins over the params overload when no args are given.
		/// </summary>
		internal SPSDataEngineException(Type resourceType , string key) : base (ResourceHelper.GetString(resourceType , key))
		{
		}

		/// <summary>
		/// Uses the message as given, with no resource lookup.
		/// </summary>
		internal SPSDataEngineException(string message) : base(message)
		{
		}

		internal SPSDataEngineException(string message , Exception innerException) : base (message , innerException)
		{
		}

		/// <summary>
		/// Creates a new instance of a SPSDataEngineException using serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected SPSDataEngineException(SerializationInfo info , StreamingContext context) : base (info , context)
		{
		}
		#endregion
	}
}
