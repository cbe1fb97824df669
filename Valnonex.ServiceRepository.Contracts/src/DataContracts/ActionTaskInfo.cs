/*
 * Carries an action task's identifier, title and name between service and client as a data
 * contract.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ActionTaskInfo
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public String Title { get; set; }
        
        [DataMember]
        public String Name { get; set; }
    }
}
