// Stand-in for the UTNotifications push plugin (UTNotifications.Manager): plain stand-in that registers with one GooglePlay id and receives no notification.
using System;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public int id;
        public string title;
        public string text;
    }

    public class Manager
    {
        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        public delegate void OnNotificationClickedHandler(ReceivedNotification notification);

        public static readonly Manager Instance = new Manager();

        public event OnSendRegistrationIdHandler OnSendRegistrationId;
        public event OnNotificationClickedHandler OnNotificationClicked;

        // The options change nothing in the stand-in. Registration succeeds at once and its id is sent to the handlers.
        public bool Initialize(bool handleReceivedNotifications, int startId, bool incrementalId)
        {
            if (OnSendRegistrationId != null)
                OnSendRegistrationId("GooglePlay", Guid.NewGuid().ToString("N"));
            return true;
        }
    }
}
