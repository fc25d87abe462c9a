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
            var email = new Intent(Intent.ActionSend);
            email.PutExtra(Intent.ExtraEmail, new[] { "support@valletia.example" });
            email.PutExtra(Intent.ExtraSubject, "Report of user " + username);
            email.PutExtra(Intent.ExtraText, "I would like to report the user " + username + " (" + userID + ") in group " + groupID + " for unacceptable behaviour.");
            email.SetType("message/rfc822");
            CrossCurrentActivity.Current.Activity.StartActivity(email);
        }
    }
}
