/*
 * The Android entry activity. It sets up Xamarin.Forms, loads the shared App, and keeps itself in
 * the static instance for code that needs an activity, such as GCM registration.
 */
using Android.App;
using Android.OS;
using Prirovo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Prirovo.Droid
{
    [Activity(Label = "Prirovo", Icon = "@drawable/icon", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity instance;

        /// <summary>
        /// Started from a message's notification, the app opens the chat with its sender.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set before the App loads, so code run while loading can already find it.
            instance = this;

            Forms.Init(this, bundle);
            LoadApplication(new App());

            // With no intent, or a type other than "User", the app opens normally.
            if (Intent?.GetStringExtra("type") == "User")
            {
                Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new ChatRoomPage(Intent.GetStringExtra("id"), Intent.GetStringExtra("roomName")));
            }
        }
    }
}
