/*
 * Enumerates chat statuses, each pinned to an explicit integer value.
 */
namespace DrariLin.Core.Data.Entities.Chat
{
    public enum ChatStatusType
    {
        Unread = 0,
        Seen = 1,
        Delete = 2
    }
}
