/*
 * Message kinds for background processes, where MentionedUsers, numbered 1, is the only member.
 */
namespace Valnonex.Contracts.Common.BackgroundProcessing
{
    public enum BackgroundProcessMessageType
    {
        MentionedUsers = 1
    }
}
