namespace Valnonex.Empirum.Common.Wcf
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Detail of the faults that the V14 SP1 services declare.
    /// </summary>
    [DataContract]
    public partial class ServiceFault
    {
        [DataMember]
        public int FaultID { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
