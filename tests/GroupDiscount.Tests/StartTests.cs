/*
 * Launches a fresh phone and checks that the first page is Login and that the screen lists both
 * sign-in images.
 */
using GroupDiscount.Stubs;
using Xunit;

namespace GroupDiscount.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void OnCreate_shows_the_Login_page_with_both_sign_in_images()
        {
            TestPhone.Launch();

            Assert.IsType<Login>(TestPhone.Page);
            string screen = Screen.Show();
            Assert.Contains("googleSignIn", screen);
            Assert.Contains("facebookSignIn", screen);
        }
    }
}
