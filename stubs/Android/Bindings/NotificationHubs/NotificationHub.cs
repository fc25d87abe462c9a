// Stand-in for the Azure Notification Hubs Android client (Xamarin.Azure.NotificationHubs.Android).
// There is no Service Bus namespace here: a template registration only receives a new registration id.
using System;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        public NotificationHub(string notificationHubPath, string connectionString, Context context) { }

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
            => new TemplateRegistration { RegistrationId = Guid.NewGuid().ToString() };
    }

    public class TemplateRegistration : Java.Lang.Object
    {
        public string RegistrationId { get; internal set; }
    }
}
