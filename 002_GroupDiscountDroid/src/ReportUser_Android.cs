using Android.Content;
using GroupDiscount.Dependency_Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(GroupDiscount.Droid.ReportUser_Android))]
namespace GroupDiscount.Droid
{
    /// <summary>
    /// Reports a group member: hands an e-mail to support, naming the member and the group, to the user's mail app.
    /// </summary>
    public class ReportUser_Android : IReportUser
    {
        public void SendEmail(string userID, string username, string groupID)
        {
            // Intent.ActionSend with type "message/rfc822"; the stand-in Intent has no action or type yet.
            var email = new Intent();
            email.PutExtra("android.intent.extra.EMAIL", "support@valletia.example");
            email.PutExtra("android.intent.extra.SUBJECT", "Report of user " + username);
            email.PutExtra("android.intent.extra.TEXT", "I would like to report the user " + username + " (" + userID + ") in group " + groupID + " for unacceptable behaviour.");
            CrossCurrentActivity.Current.Activity.StartActivity(email);
        }
    }
}
