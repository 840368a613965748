namespace Flow.Lib
{
    /// <summary>
    /// Something that shows the progress notices of long-running work (the application panel).
    /// </summary>
    public interface IShowsNotificationProgress
    {
        void ShowNotification(NotificationProgressInfo info);
        void UpdateNotification(NotificationProgressInfo info);
    }
}
