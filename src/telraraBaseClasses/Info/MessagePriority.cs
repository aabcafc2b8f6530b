/*
 * Four message severity levels, ordered from information up to critical error and numbered 0 to 3
 * by default.
 */
namespace telrara.Info
{
    /// <summary>
    /// Приоритеты сообщений.
    /// </summary>
    public enum MessagePriority
    {
        MESSAGE_PRIORITY_INFO ,
        MESSAGE_PRIORITY_WARNING,
        MESSAGE_PRIORITY_NON_CRITICAL_ERROR,
        MESSAGE_PRIORITY_CRITICAL_ERROR,
    }
}
