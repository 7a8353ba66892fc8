/*
 * Starts the app by setting the language from the device culture, checking storage permission and
 * token authorization, initializing SQLite and creating the local database objects. It then picks
 * the first page from the stored user. A saved user with a password gets the tabbed page: an
 * expired token is refreshed in the background, the platform service registers, and cached users
 * are refreshed from the API. Resuming asks the platform service for messages not yet received.
 */
using Prirovo.PrirovoApiHttpClient;
using Prirovo.Interfaces;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.Views;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using Plugin.Connectivity;
using SQLitePCL;

namespace Prirovo
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            GlobalUtility.Language = DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName;

            PermissionsChecker.PermissionCheck(Permission.Storage, null);

            PrirovoAPI.CheckAccessTokenAuthorization();
            // Runs before any database object below is constructed.
            Batteries.Init();

            new UsersDatabase();
            new CurrentUserData();
            new MessageDatabase();
            new AttachmentDatabase();
            new UnsentReadMessagesDatabase();
            new VisitRequestDatabase();

            var user = GlobalUtility.GetCurrentUser();

            // A missing user or an empty password leads to the login page.
            if (user == null || string.IsNullOrEmpty(user.password))
            {
                MainPage = new NavigationPage(new LoginPageView())
                {
                    BarTextColor = Color.White
                };
            }
            else
            {
                // The token refresh is not awaited, so the tabbed page can appear before a new
                // token arrives.
                if (GlobalUtility.myCurrentUser.expires <= DateTime.UtcNow)
                {
                    Task.Run(() =>
                    {
                        GlobalUtility.GetAccessToken();
                    });
                }
                try
                {
                    DependencyService.Get<IUtility>().Register();
                    // Not awaited; its errors are caught inside it, so this catch only sees
                    // failures from Register or the synchronous start of UpdateUsers.
                    UpdateUsers();
                }
				catch (Exception ex)
				{
				}

                MainPage = new NavigationPage(new IshaarTabbedPage())
                {
                    BarTextColor = Color.White
                };
            }
        }

        /// <summary>
        /// Skipped when offline; users are fetched one at a time by Id and upserted, a failed
        /// status skips that user, and any exception ends the loop silently.
        /// </summary>
        public async Task UpdateUsers()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var users = UsersDatabase.GetUsers();
                    foreach (var item in users)
                    {
                        HttpResponseMessage response = await MyApiHttpClient.GetAsync("http://" + GlobalUtility.IPAddress + "/api/Account/UserInfo/" + item.Id, "", PrirovoAPI.Headers());
                        if (response.IsSuccessStatusCode)
                        {
                            var json = MyApiHttpClient.GetHttpResponseMessageContent(response);
                            var userInfo = JsonConvert.DeserializeObject<User>(json);
                            UsersDatabase.AddOrUpdateUserData(userInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            DependencyService.Get<IUtility>().GetNotRecievedMessages();
        }
    }
}
