// Stand-in for Plugin.AzurePushNotification: the push service is the phone's. Registering succeeds at once; the text
// phone makes a notification arrive (SendReceived) or be opened by the user (SendOpened).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.AzurePushNotification.Abstractions;

namespace Plugin.AzurePushNotification.Abstractions
{
    public class AzurePushNotificationDataEventArgs : EventArgs
    {
        public AzurePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; private set; }
    }

    public class AzurePushNotificationResponseEventArgs : EventArgs
    {
        public AzurePushNotificationResponseEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; private set; }
    }

    public class AzurePushNotificationTokenEventArgs : EventArgs
    {
    }

    public class AzurePushNotificationErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}

namespace Plugin.AzurePushNotification
{
    public class CrossAzurePushNotification
    {
        public static CrossAzurePushNotification Current { get; internal set; } = new CrossAzurePushNotification();

        public event EventHandler<AzurePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<AzurePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<AzurePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<AzurePushNotificationErrorEventArgs> OnNotificationError;

        public Task RegisterForPushNotifications()
        {
            return Task.CompletedTask;
        }

        public Task RegisterAsync(string[] tags)
        {
            return Task.CompletedTask;
        }

        /// <summary>The text phone: a notification arrives (data as the Android push service gives it: title, message, startcmd).</summary>
        public void SendReceived(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new AzurePushNotificationDataEventArgs(data));
        }

        /// <summary>The text phone: the user opens a notification.</summary>
        public void SendOpened(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new AzurePushNotificationResponseEventArgs(data));
        }
    }
}
