using GroupDiscount.DataManagers;
using GroupDiscount.Dependency_Interfaces;
using Application = Xamarin.Forms.Application;

[assembly: Xamarin.Forms.Dependency(typeof(GroupDiscount.Droid.RegisterNotificationHub_Android))]
namespace GroupDiscount.Droid
{
    /// <summary>
    /// Registers the token FirebaseRegistrationService stored as "PushChannel" with the hub;
    /// RegisterAsync then tags the installation with the stored UserID.
    /// </summary>
    public class RegisterNotificationHub_Android : RegisterNotificationHub
    {
        public async void Register()
        {
            if (Application.Current.Properties.TryGetValue("PushChannel", out object channel) && channel != null)
                await AzureNotificationHubService.RegisterAsync(BackendManager.DefaultManager.CurrentClient.GetPush(), channel.ToString());
        }
    }
}
