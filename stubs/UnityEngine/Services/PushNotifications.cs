// Stand-in for Unity Gaming Services' push notifications (stubs/UnityEngine/Services): registration answers a local token; received notifications are delivered to the listeners.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.PushNotifications
{
    public class PushNotificationsService
    {
        public static PushNotificationsService Instance { get; } = new PushNotificationsService();

        public event Action<Dictionary<string, object>> OnNotificationReceived;

        public string Token { get; private set; }

        public Task<string> RegisterForPushNotificationsAsync()
        {
            Token = Token ?? Guid.NewGuid().ToString("N");
            return Task.FromResult(Token);
        }

        public void Receive(Dictionary<string, object> notificationData) => OnNotificationReceived?.Invoke(notificationData);
    }
}
