/*
 * Each test class derives from TestPhone, whose constructor installs the app on a fresh temporary
 * directory, clears alerts and notifications, points the app's addresses at the local server and
 * recreates the local databases. The server starts once per run on a free loopback port and writes
 * its log into serverOutput, where Pin finds sent PINs. Helpers act on the UI thread and wait for
 * idle, poll conditions, answer alerts and call the server with the current user's token. Parallel
 * runs are disabled because the phone, the server log and the app's globals are static and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using Newtonsoft.Json;
using Prirovo.Droid;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirovo.Tests
{
    /// <summary>
    /// A phone with the app installed on fresh storage, against a server stand-in of the tests.
    /// </summary>
    public abstract class TestPhone
    {
        /// <summary>
        /// Holds all server output for the whole run; Pin searches it, so PINs from earlier tests
        /// stay in it.
        /// </summary>
        static readonly StringWriter serverOutput = new StringWriter();
        static readonly int port = FreePort();
        /// <summary>
        /// Started during static initialization, before any test; the synchronized writer lets
        /// server threads log concurrently.
        /// </summary>
        static readonly object server = ServerStandIn.Start(port, TextWriter.Synchronized(serverOutput));
        static readonly HttpClient http = new HttpClient();

        protected TestPhone()
        {
            // A new GUID directory gives each test empty storage, so no stored user or database
            // row carries over.
            Phone.Install(typeof(MainActivity).Assembly, Path.Combine(Path.GetTempPath(), "prirovo-tests", Guid.NewGuid().ToString("N")));
            Phone.Alert = null;
            Phone.Notifications.Clear();
            Forms.Init(Android.App.Application.Context, null);
            GlobalUtility.IPAddress = GlobalUtility.FileStorageAddres = "127.0.0.1:" + port;
            GlobalUtility.myCurrentUser = null;
            new CurrentUserData();
            new UsersDatabase();
            new MessageDatabase();
            new AttachmentDatabase();
            new VisitRequestDatabase();
        }

        static int FreePort()
        {
            // Binding to port 0 makes the OS choose an unused port, which is read back and
            // released for the server.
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

        protected static Page CurrentPage => Ui(() => ((NavigationPage)Application.Current.MainPage).CurrentPage);

        protected static T Named<T>(string name) where T : Element => Ui(() => CurrentPage.FindByName<T>(name));

        protected static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about ten seconds, then asserts once more so a
            // timeout fails the test.
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Waits for the alert, answers it and returns its message.
        /// </summary>
        protected static string Answer(bool accept = true)
        {
            WaitFor(() => Phone.Alert != null);
            var alert = Phone.Alert;
            // Cleared before answering, so a later alert raised by the answer is awaited anew
            // instead of returning this one.
            Phone.Alert = null;
            // Setting the result on the UI thread lets the app's awaited alert continue; WaitIdle
            // then lets it act on the answer.
            Phone.Ui.Run(() => alert.SetResult(accept));
            Phone.Ui.WaitIdle();
            return alert.Message;
        }

        /// <summary>
        /// The last PIN that the server's SMS gateway sent to the number.
        /// </summary>
        protected static string Pin(string number)
        {
            // Last takes the newest PIN sent to the number and throws if none was sent.
            return Regex.Matches(serverOutput.ToString(), "SMS to " + number + ": your verification PIN is (\\d{4})").Last().Groups[1].Value;
        }

        /// <summary>
        /// Signs the number up through the app's API calls, storing the user as the app does.
        /// </summary>
        protected static async Task<CurrentUser> SignIn(string number)
        {
            await PrirovoAPI.NumberVerifiy(number);
            // The PIN is read only here, after NumberVerifiy has made the server send it.
            var registration = await PrirovoAPI.Register(number, "Test User", "Test Org", Pin(number));
            await PrirovoAPI.Login(number, registration.Password);
            return GlobalUtility.myCurrentUser;
        }

        protected static async Task<string> Server(string path, object body = null)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, "http://" + GlobalUtility.IPAddress + path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            request.Headers.Add("Authorization", "Bearer " + GlobalUtility.myCurrentUser?.access_token);
            var response = await http.SendAsync(request);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// A message that the staff sends through the server, as a push carries it.
        /// </summary>
        protected static async Task<Message> StaffMessage(string senderId, string receiverId, string text, int attachmentId = 0)
        {
            var json = await Server("/staff/Messages", new { SenderId = senderId, ReceiverId = receiverId, ReceiverType = "User", MessageType = attachmentId == 0 ? "Text" : "Attachment", AttachmentId = attachmentId, MessageContent = text });
            return JsonConvert.DeserializeObject<Message>(json);
        }

        protected static async Task<bool> NotReceived(int serverId)
        {
            // Searches the raw JSON for the id followed by a comma, so id 12 does not match 123.
            return (await Server("/api/Messages/NotReceived")).Contains("\"MessageId\":" + serverId + ",");
        }
    }
}
