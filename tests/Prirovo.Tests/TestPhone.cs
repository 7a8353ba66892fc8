using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.StandIn;
using Prirovo.Droid;
using Prirovo.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirovo.Tests
{
    /// <summary>
    /// A phone with the app installed on fresh storage, against a server stand-in of its own.
    /// </summary>
    public abstract class TestPhone
    {
        public static readonly StringWriter ServerOutput = new StringWriter();
        static readonly int port = FreePort();
        static readonly object server = ServerStandIn.Start(port, TextWriter.Synchronized(ServerOutput));

        protected TestPhone()
        {
            Phone.Install(typeof(MainActivity).Assembly, Path.Combine(Path.GetTempPath(), "prirovo-tests", Guid.NewGuid().ToString("N")));
            Phone.Alert = null;
            Phone.Notifications.Clear();
            GlobalUtility.IPAddress = GlobalUtility.FileStorageAddres = "127.0.0.1:" + port;
            GlobalUtility.myCurrentUser = null;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        protected static void Launch(Intent intent = null)
        {
            Phone.Launch(intent ?? new Intent(Android.App.Application.Context, typeof(MainActivity)));
            Phone.Ui.WaitIdle();
        }

        protected static T Ui<T>(Func<T> read) => Phone.Ui.Invoke(read);

        protected static void Ui(Action act)
        {
            Phone.Ui.Invoke(act);
            Phone.Ui.WaitIdle();
        }

        protected static Xamarin.Forms.Page CurrentPage => Ui(() => ((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage);

        protected static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// The last PIN that the server's SMS gateway sent to the number.
        /// </summary>
        protected static string Pin(string number)
        {
            return Regex.Matches(ServerOutput.ToString(), "SMS to " + number + ": your verification PIN is (\\d{4})").Last().Groups[1].Value;
        }
    }
}
