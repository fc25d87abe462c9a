// Stand-in for the Android-only part of the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client on
// Android): the server-flow sign-in on a Context. There is no web sign-in page here: the phone's Google
// (or Facebook) account is the token, handed to the backend as the client's token sign-in does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using GroupDiscount.Stubs;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class AndroidLoginExtensions
    {
        public static async Task<MobileServiceUser> LoginAsync(this MobileServiceClient client, Context context, MobileServiceAuthenticationProvider provider, string uriScheme, IDictionary<string, string> parameters)
        {
            var account = provider == MobileServiceAuthenticationProvider.Facebook ? Phone.FacebookAccount : Phone.GoogleAccount;
            if (account == null)
                throw new InvalidOperationException("Authentication was cancelled by the user.");
            return await client.LoginAsync(provider, new JObject { ["access_token"] = account });
        }
    }
}
