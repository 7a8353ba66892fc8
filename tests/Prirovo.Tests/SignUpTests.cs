/*
 * Drives the login page through its named entries and buttons to check sign-up. A PIN read from
 * the server's SMS log completes registration and opens the tabbed page. An empty form, a refused
 * number, a wrong PIN and a stored user with an unsent PIN each raise their own alert. Type and
 * Tap run on the UI thread and wait for it to go idle, so each assertion sees the page after the
 * action.
 */
using Prirovo.LanguageResources;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.Views;
using Xamarin.Forms;
using Xunit;

namespace Prirovo.Tests
{
    public class SignUpTests : TestPhone
    {
        static void Type(string name, string text) => Ui(() => Named<Entry>(name).Text = text);

        static void Tap(string name) => Ui(() => Named<Button>(name).SendClicked());

        [Fact]
        public void SignUpVerifiesThePinAndOpensTheTabs()
        {
            Launch();
            Type("MobileNumber", "0500000001");
            Type("FullName", "Sara");
            Type("OrganizationName", "Clinic");
            Tap("LoginButton");
            // The PIN entry becomes visible once the PIN request succeeds, so the wait covers the
            // server round trip.
            WaitFor(() => Named<Entry>("AuthenticationNumber").IsVisible);

            // The local number 0500000001 is stored as 966500000001, the form the SMS log and the
            // stored user name use.
            Type("AuthenticationNumber", Pin("966500000001"));
            Tap("VerifyButton");
            WaitFor(() => CurrentPage is IshaarTabbedPage);
            Assert.Equal("966500000001", CurrentUserData.GetUser().userName);
            Assert.False(string.IsNullOrEmpty(GlobalUtility.myCurrentUser.password));
        }

        [Fact]
        public void RefusalsShowTheirMessages()
        {
            Launch();
            Tap("LoginButton");
            Assert.Contains("Username or password is empty", Answer());

            Type("MobileNumber", "0511111111");
            Type("FullName", "Sara");
            Tap("LoginButton");
            Assert.Equal(MyLanguage.LoginPage_ErrorMessage1, Answer());

            Type("MobileNumber", "0500000004");
            Tap("LoginButton");
            WaitFor(() => Named<Entry>("AuthenticationNumber").IsVisible);
            // Picks a four-digit PIN that surely differs from the one sent, so verification is
            // refused.
            Type("AuthenticationNumber", Pin("966500000004") == "0000" ? "1111" : "0000");
            Tap("VerifyButton");
            Assert.Equal(MyLanguage.LoginPage_ErrorMessage15, Answer());
            Assert.True(Named<Button>("VerifyButton").IsVisible);
        }

        [Fact]
        public void AnExpiredPinGoesBackToRequestMode()
        {
            // No PIN was requested for this number, so the PIN 1234 typed later is refused with
            // the expiry message and the page falls back to request mode.
            CurrentUserData.AddCurrentUserData(new CurrentUser { access_token = "key", PhoneNumber = "0500000005", FullName = "Omar" });
            Launch();
            Assert.True(Named<Entry>("AuthenticationNumber").IsVisible);

            Type("AuthenticationNumber", "1234");
            Tap("VerifyButton");
            Assert.Equal(MyLanguage.LoginPage_ErrorMessage17, Answer());
            Assert.False(Named<Entry>("AuthenticationNumber").IsVisible);
            Assert.Equal(MyLanguage.LoginPage_LoginButton, Named<Button>("LoginButton").Text);
        }
    }
}
