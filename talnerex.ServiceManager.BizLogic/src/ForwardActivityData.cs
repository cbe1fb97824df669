/*
 * Immutable value holding optional RoleID, UserID, OlaID and an HTML comment.
 */
using System;

namespace talnerex.ServiceManager.BizLogic
{
    public readonly record struct ForwardActivityData(Guid? RoleID, Guid? UserID, Guid? OlaID, string CommentHtml);
}
