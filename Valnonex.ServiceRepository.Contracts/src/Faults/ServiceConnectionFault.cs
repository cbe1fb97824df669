/*
 * A fault that carries an optional HTTP status code and the name of a configuration.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.Faults
{
    [DataContract]
    public class ServiceConnectionFault : FaultWithMessage
    {
        /// <summary>
        /// The status is nullable, so a fault raised without any HTTP response can leave it unset.
        /// </summary>
        [DataMember]
        public HttpStatusCode? Status { get; set; }

        [DataMember]
        public String ConfigurationName { get; set; }
        
    }
}
