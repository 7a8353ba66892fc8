/*
 * The Android IUtility, registered with the DependencyService. Register signs the device up with
 * GCM, passing the main activity and the receiver's sender ids. GetNotRecievedMessages asks the
 * server for the messages it still holds as not received, then hands each of them in turn to
 * MyGcmListenerService.MessageHandler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gcm.Client;
using Newtonsoft.Json;
using Prirovo.Droid.GcmNotifications;
using Prirovo.Droid.Interfaces;
using Prirovo.Interfaces;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Xamarin.Forms;

[assembly: Dependency(typeof(Utility))]
namespace Prirovo.Droid.Interfaces
{
    public class Utility : IUtility
    {
        public void Register()
        {
            // Needs MainActivity.instance, which is set in the activity's OnCreate.
            GcmClient.Register(MainActivity.instance, MyBroadcastReceiver.SENDER_IDS);
        }

        /// <summary>
        /// Handles the messages that the server holds and that never arrived, as pushes are.
        /// </summary>
        public async Task GetNotRecievedMessages()
        {
            // Any failure, including a login inside Headers that throws, ends the fetch silently.
            try
            {
                var response = await MyApiHttpClient.GetAsync("http://" + GlobalUtility.IPAddress + "/api/Messages/NotReceived", "", PrirovoAPI.Headers());
                if (!response.IsSuccessStatusCode)
                    return;
                var messages = JsonConvert.DeserializeObject<List<Message>>(MyApiHttpClient.GetHttpResponseMessageContent(response));
                var service = new MyGcmListenerService();
                // Awaited one at a time, so messages are handled in the order the server listed
                // them.
                foreach (var message in messages)
                    await service.MessageHandler(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
