/*
 * The page runs a two-step sign-in: the user enters a name, mobile number and organization to ask
 * the server for a PIN, then types that PIN to register. The constructor reads the stored user to
 * pick the starting step, and RequestPINMode and VerifyPINMode switch which controls are shown.
 * The login click and the constructor both set FormatedPhoneNumber, which the verify click later
 * reads. Verification registers, logs in with the returned password, retries the admin
 * registration and then replaces the app's main page. LoginPageErrorMessage turns server status
 * codes into localized alert text.
 */
using System;
using Xamarin.Forms;
using Prirovo.Models;
using Prirovo.LocalDatabase;
using Plugin.Connectivity;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.Utilities;
using Prirovo.LanguageResources;

namespace Prirovo.Views
{
    public partial class LoginPageView : ContentPage
    {
        /// <summary>
        /// Shared between the steps. It is written by the constructor (only when the stored number
        /// is longer than one character) or by the login click, and read by ButtonVerifyNowClicked;
        /// if neither has set it, Register receives an empty string.
        /// </summary>
        private string FormatedPhoneNumber = "";

        public LoginPageView()
        {
            try
            {
                InitializeComponent();
                // A missing stored user, or one without a phone number or name, starts the page in
                // the PIN request step; otherwise the fields are prefilled and the page opens
                // ready for a PIN.
                CurrentUser user = CurrentUserData.GetUser(null);
                if (user == null || string.IsNullOrEmpty(user.PhoneNumber) || string.IsNullOrEmpty(user.FullName))
                {
                    RequestPINMode();
                }
                else
                {
                    MobileNumber.Text = user.PhoneNumber;

                    // convert phone number to the format 966xxxxxxxxx
                    if (MobileNumber.Text.Length > 1)
                    {
                        // For example, a stored "0501234567" is trimmed and loses its first
                        // character, giving "966501234567"; the length check keeps Substring(1)
                        // from running on an empty string.
                        FormatedPhoneNumber = "966" + MobileNumber.Text.Trim().Substring(1);
                    }

                    FullName.Text = user.FullName;
                    OrganizationName.Text = user.OrganizationName;
                    VerifyPINMode();
                }
            }
            catch (Exception e) {}
        }

        /// <summary>
        /// The user record is stored locally and set as the global current user before the
        /// connectivity check, so it is kept even when the device is offline and no PIN is
        /// requested.
        /// </summary>
        private async void ButtonLoginNowClicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(FullName.Text) || String.IsNullOrEmpty(MobileNumber.Text))
                {
                    await DisplayAlert("Alert            تنبيه", "الرجاء إكمال البيانات \n Username or password is empty", "OK");
                    return;
                }
                // Hides the PIN box and verify button until the server accepts the number.
                RequestPINMode();
                CurrentUser aCurrentUser = new CurrentUser { access_token = "key", PhoneNumber = MobileNumber.Text.Trim(), FullName = FullName.Text, OrganizationName = OrganizationName.Text };
                CurrentUserData.ClearCurrentUserData(null);
                CurrentUserData.AddCurrentUserData(aCurrentUser, null);
                GlobalUtility.myCurrentUser = aCurrentUser;
                if (CrossConnectivity.Current.IsConnected)
                {
                    LoginButton.IsVisible = false;
                    Indicator.IsRunning = true;
                    try
                    {
                        // convert phone number to the format 966xxxxxxxxx
                        FormatedPhoneNumber = "966" + MobileNumber.Text.Trim().Substring(1);

                        RegistrationResponce registrationResponce = await PrirovoAPI.NumberVerifiy(FormatedPhoneNumber);
                        // On any non-success status the mapped message is shown and the page stays
                        // in the request step; on success the PIN box appears, emptied.
                        if (registrationResponce.Status != (int)RegistrationMessageStatus.Success)
                        {
                            string messageResource = LoginPageErrorMessage.GetErrorMessage(registrationResponce.Status);
                            await DisplayAlert("", messageResource, LanguageResources.MyLanguage.OK);
                        }
                        else
                        {
                            VerifyPINMode();
                        }                        
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("title", ex.Message, "OK");
                    }
                    // Restored after both the success path and the inner catch, so the button
                    // comes back after a failed request too.
                    LoginButton.IsVisible = true;
                    Indicator.IsRunning = false;

                    // This check runs after the request has been sent and only shows an alert; it
                    // does not stop the flow.
                    if(Device.RuntimePlatform != Device.iOS && Device.RuntimePlatform != Device.Android)
                    {
                        await DisplayAlert("Alert            تنبيه", "إن جهازك غير مدعوم \nYour Device Platform is not Supported", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Alert            تنبيه", "لا يوجد شبكة انترنت \nThere is no Internet Connection", "OK");
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Depends on FormatedPhoneNumber from the constructor or the login click and on the PIN
        /// typed into AuthenticationNumber.
        /// </summary>
        private async void ButtonVerifyNowClicked(object sender, EventArgs e)
        {
            VerifyButton.IsVisible = false;
            Indicator.IsRunning = true;
            try
            {               
                RegistrationResponce registrationResponce = await PrirovoAPI.Register(FormatedPhoneNumber, FullName.Text, OrganizationName.Text, AuthenticationNumber.Text);
                // Success and status 17 are handled below; every other status shows its mapped
                // message and re-enables the verify button.
                if (registrationResponce.Status != (int)RegistrationMessageStatus.Success && registrationResponce.Status != 17)
                {
                    string messageResource = LoginPageErrorMessage.GetErrorMessage(registrationResponce.Status) ;
                    await DisplayAlert("", messageResource, LanguageResources.MyLanguage.OK);
                    VerifyButton.IsVisible = true;
                    Indicator.IsRunning = false;
                    return;
                }
                else if(registrationResponce.Status == 17)
                {
                    // The verify button stays hidden because RequestPINMode hides it, so the user
                    // has to ask for a new PIN through the login button.
                    string messageResource = LanguageResources.MyLanguage.LoginPage_ErrorMessage17;
                    await DisplayAlert("", messageResource, LanguageResources.MyLanguage.LoginPage_Try_Again);
                    RequestPINMode();
                    Indicator.IsRunning = false;
                    return;
                }
                // The password returned by Register is passed straight to Login; it is not stored
                // here.
                await PrirovoAPI.Login(FormatedPhoneNumber, registrationResponce.Password);

                // register save the member into the admin.
                bool isRegisterToAdmin = false;
                bool tryAgain;
                // Repeats while RegisterToAdmin returns false and the user picks Try Again;
                // choosing Cancel makes DisplayAlert return false, which ends the loop and still
                // continues to the main page.
                do
                {
                    isRegisterToAdmin = await PrirovoAPI.RegisterToAdmin();
                    tryAgain = !isRegisterToAdmin;
                    if (tryAgain)
                    {
                        tryAgain = await DisplayAlert(LanguageResources.MyLanguage.LoginPageView_RegisterToAdminFailedTittle, LanguageResources.MyLanguage.LoginPageView_RegisterToAdminFailedMessage, LanguageResources.MyLanguage.LoginPage_Try_Again, LanguageResources.MyLanguage.Cancel);
                    }
                } while (tryAgain);
                // Replacing MainPage takes this login page out of the navigation hierarchy, with
                // the tabbed page as the new root.
                Application.Current.MainPage = new NavigationPage(new IshaarTabbedPage())
                {
                    BarTextColor = Color.White,
                };
                await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("title", ex.Message, "OK");
                VerifyButton.IsVisible = true;
            }
            // Reached after the catch as well as after success, so the indicator always stops on
            // these paths.
            Indicator.IsRunning = false;
        }

        private void RequestPINMode()
        {
            LoginButton.Text = LanguageResources.MyLanguage.LoginPage_LoginButton;
            AuthenticationNumber.IsVisible = false;
            VerifyButton.IsVisible = false;
        }

        /// <summary>
        /// Clears AuthenticationNumber so an earlier PIN is not sent again; the login button is
        /// relabeled for requesting a new PIN.
        /// </summary>
        private void VerifyPINMode()
        {
            LoginButton.Text = LanguageResources.MyLanguage.LoginPage_NewVerivicationPIN;
            AuthenticationNumber.IsVisible = true;
            AuthenticationNumber.Text = "";
            VerifyButton.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            // The images are set on each appearance because OnDisappearing clears them.
            TelvaviaIconBackground.Source = "background.png";
            TelvaviaIcon.Source = "logo.png";
        }

        /// <summary>Frees memory when the page is closed.</summary>
        protected override void OnDisappearing()
        {
            TelvaviaIconBackground.Source = null;
            TelvaviaIcon.Source = null;
        }
    }

    class LoginPageErrorMessage
    {
        /// <summary>
        /// Maps known RegistrationMessageStatus values to their localized messages; for an unmapped
        /// status n the result is the generic message followed by " :" and n.
        /// </summary>
        public static string GetErrorMessage(int status)
        {
            switch (status)
            {
                case (int)RegistrationMessageStatus.MobileNotFoundInMasterData:return LanguageResources.MyLanguage.LoginPage_ErrorMessage1;
                case (int)RegistrationMessageStatus.ErrorUpdatingUserPin: return LanguageResources.MyLanguage.LoginPage_ErrorMessage7;
                case (int)RegistrationMessageStatus.BlockedAccount: return LanguageResources.MyLanguage.LoginPage_ErrorMessage10;
                case (int)RegistrationMessageStatus.InvalidPin: return LanguageResources.MyLanguage.LoginPage_ErrorMessage15;
                case (int)RegistrationMessageStatus.ErrorWhileGeneratingSMS: return LanguageResources.MyLanguage.LoginPage_ErrorMessage16;
                case (int)RegistrationMessageStatus.Exception: return LanguageResources.MyLanguage.LoginPage_ErrorMessage_5;
                case (int)RegistrationMessageStatus.NoMobileConnection: return LanguageResources.MyLanguage.LoginPage_ErrorMessage_4;
                case (int)RegistrationMessageStatus.ConvertParametersError: return LanguageResources.MyLanguage.LoginPage_ErrorMessage_1;
                default: return LanguageResources.MyLanguage.LoginPage_ErrorMessage + " :" + status;
            }
        }
    }
}
