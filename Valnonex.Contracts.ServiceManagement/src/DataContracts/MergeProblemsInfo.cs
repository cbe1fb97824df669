/*
 * Merge request fixed to the problem type. TypeId overrides the base property and is set to
 * ProblemTypeId both in the constructor and before deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    [DataContract]
    public class MergeProblemsInfo : MergeTicketsInfo
    {
        public static readonly Guid ProblemTypeId = new Guid("ae98d261-1761-4cdb-8675-9c1947799ad1");

        public override Guid TypeId { get; set; }

        public MergeProblemsInfo()
        {
            SetDefaults();
        }

        /// <summary>
        /// Needed because the serializer creates the object without calling the constructor.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            TypeId = ProblemTypeId;
        }
    }
}
