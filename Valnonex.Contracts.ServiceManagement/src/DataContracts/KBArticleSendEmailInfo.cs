/*
 * Email request about a KB article that adds a portal-link flag to the inherited send-email
 * fields.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Contracts.Common;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  [Serializable]
  [DataContract]
  public class KBArticleSendEmailInfo : SendBaseEmailInfo
  {
    [DataMember]
    public bool AddLinkToPortal { get; set; }

    /// <summary>
    /// The attribute ties this ID to the SVMKBArticleType schema with relation type OnlyRelation.
    /// </summary>
    [DataMember]
    [SchemaRelation(Type = SchemaRelationType.OnlyRelation, Name = "SVMKBArticleType")]
    public Guid KbArticleObjectId { get; set; }
  }
}
