using System;
using System.Runtime.Serialization;
using Valnonex.Common;
using Valnonex.Resources;


namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
   /// <summary>
   /// Every message is resolved from resource text inside the base constructor call, so Message
   /// already holds the finished text and is never looked up again. A string with an Exception
   /// binds to the (message, Exception) overload and is used as literal text, not as a resource
   /// name. The other public constructors are internal, so only this assembly can raise the type.
   /// [Serializable] and the protected (SerializationInfo, StreamingContext) constructor are both
   /// needed for the exception to be rebuilt on the receiving side. The class adds no fields, so
   /// the base type carries all state. Any field added later must be written in GetObjectData and
   /// read back in that constructor.
   /// </summary>
   [Serializable]
   public class SQLConnectorException : ApplicationException
   {
      #region CTOR

      /// <summary>
      ///     generic ResourceException
      /// </summary>
      /// <param name="resourceType">Resourcetype which should be used to get all texturual messages from</param>
      /// <param name="innerException">the actual inner Exception</param>
      /// <param name="key">the key in the Resourcefile</param>
      /// <param name="args">the optional message arguments</param>
      internal SQLConnectorException( Type resourceType,
                                      Exception innerException,
                                      string key,
                                      params object[] args ) : base( ResourceHelper.GetString( resourceType,
                                                                                               key,
                                                                                               args ),
                                                                     innerException )
      {
      }

      /// <summary>
      ///     generic ResourceException
      /// </summary>
      /// <param name="resourceType">Resourcetype which should be used to get all texturual messages from</param>
      /// <param name="key">the key in the Resourcefile</param>
      /// <param name="args">the optional message arguments</param>
      internal SQLConnectorException( Type resourceType,
                                      string key,
                                      params object[] args ) : base( ResourceHelper.GetString( resourceType,
                                                                                               key,
                                                                                               args ) )
      {
      }

      /// <summary>
      ///     generic ResourceException
      /// </summary>
      /// <param name="resourceType">This resource will be used to get the message from </param>
      /// <param name="key">the key in the Resourcefile</param>
      internal SQLConnectorException( Type resourceType,
                                      string key ) : base( ResourceHelper.GetString( resourceType,
                                                                                     key ) )
      {
      }

      /// <summary>
      ///     generic ResourceException
      /// </summary>
      /// <param name="resourceName">the name of the Resource which is contained within Valnonex.Resources</param>
      /// <param name="args">the optional message arguments</param>
      internal SQLConnectorException( string resourceName,
                                      params object[] args ) : base( ResourceHelper.GetStringByName( resourceName,
                                                                                                     args ) )
      {
      }

      /// <summary>
      ///     generic ResourceException
      /// </summary>
      internal SQLConnectorException( string   message,
                                      Exception outerException ) : base( message,
                                                                         outerException )
      {
      }

      #region Serialization

      // Constructor needed for serialization 
      // when exception propagates from a remoting server to the client.
      protected SQLConnectorException( SerializationInfo info,
                                       StreamingContext context ) : base( info,
                                                                          context )
      {
      }

      #endregion

      #endregion
   }
}
