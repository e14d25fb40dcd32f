/*
 * Carries one shell change notification type and two item strings, which the constructor sets to
 * empty rather than null.
 */
namespace OneCommander
{
    public struct NotifyInfos
    {
        public ShellNotifications.SHCNE Notification;
        public string Item1;
        public string Item2;
        public NotifyInfos(ShellNotifications.SHCNE notification)
        {
            Notification = notification;
            Item1 = "";
            Item2 = "";
        }


    }
}
