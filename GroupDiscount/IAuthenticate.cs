/*
 * Contract for Google and Facebook sign-in and for sign-out; the Google call returns a
 * MobileServiceUser, while the Facebook call returns nothing and receives a Login.
 */
using GroupDiscount.DataManagers;
using Microsoft.WindowsAzure.MobileServices;
using System.Threading.Tasks;

namespace GroupDiscount
{
    public interface IAuthenticate
    {
        Task<MobileServiceUser> AuthenticateGoogle(string authority);

        Task Unauthenticate();

        void AuthenticateFacebook(string authority, Login login);
    }
}
