/*
 * Handles Google Cloud Messaging registration for the signed-in user through the Gcm.Client
 * library. MyBroadcastReceiver accepts GCM message, registration-callback and retry broadcasts for
 * the app's package category, and passes them to PushHandlerService, its generic type argument.
 * When a registration id arrives, the service waits for the user's access token. It posts the id
 * to the server's notification endpoint unless it matches the stored handle, then saves the
 * returned registration id and the new handle on GlobalUtility.myCurrentUser and persists them.
 * Unregistration leads to a fresh registration, errors are only logged, and incoming messages
 * produce no action here.
 */
using System;

using Android.App;
using Android.Content;
using Android.Util;

using Gcm.Client;
using Android.Gms.Gcm;

using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.Droid.Interfaces;

using System.Net.Http;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace Prirovo.Droid.GcmNotifications
{
    //You must subclass this!
    [BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[] { "com.melrizo.prirovo" })]
    [IntentFilter(new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[] { "com.melrizo.prirovo" })]
    [IntentFilter(new string[] { "com.google.android.gcm.intent.RETRY" }, Categories = new string[] { "com.melrizo.prirovo" })]
    public class MyBroadcastReceiver : GcmBroadcastReceiverBase<PushHandlerService>
    {
        // PushHandlerService passes these sender ids to the GcmServiceBase constructor.
        public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };

        public const string TAG = "MyBroadcastReceiver-GCM";
    }

    [Service] //Must use the service tag
    public class PushHandlerService : GcmServiceBase
    {
        public static string RegistrationID { get; private set; }

        public PushHandlerService() : base(MyBroadcastReceiver.SENDER_IDS)
        {
            Log.Info(MyBroadcastReceiver.TAG, "PushHandlerService() constructor");
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            // registered is async void, but its token wait loop runs before any await. This
            // callback therefore does not return until an access token exists, and the HTTP post
            // finishes afterwards without being awaited.
            registered(context, registrationId);
        }

        async void registered(Context context, string GcmRegistrationId)
        {
            try
            {
                // Polls once a second, blocking the current thread, until login has filled in the
                // access token that the Authorization header below needs.
                while (string.IsNullOrEmpty(GlobalUtility.myCurrentUser.access_token))
                {
                    Java.Lang.Thread.Sleep(1000);
                }

                //there is no need to update token if new Token equals prevoius one
                if (GlobalUtility.myCurrentUser.PNS_Handle == GcmRegistrationId)
                {
                    return;
                }

                var headers = new System.Collections.Generic.Dictionary<string, string>();
                headers["Authorization"] = "Bearer " + GlobalUtility.GetAccessToken(null);

                var deviceRegistration = new DeviceRegistration
                {
                    Platform = "gcm",
                    Handle = GcmRegistrationId,
                    RegisterationId = GlobalUtility.myCurrentUser.RegisterationId
                };

                var requestBody = JsonConvert.SerializeObject(deviceRegistration);

                var response =
                    await MyApiHttpClient.PostAsync("http://" + GlobalUtility.IPAddress + "/api/UserNotifications",
                                                    requestBody,
                                                    "",
                                                    headers,
                                                    true);

                if (response.IsSuccessStatusCode)
                {
                    var strResult = MyApiHttpClient.GetHttpResponseMessageContent(response);
                    // The body is treated as a quoted string, so its first and last characters are
                    // dropped: a 5-character body of abc in quotes becomes abc. A body shorter
                    // than two characters makes Substring throw, which the catch below absorbs,
                    // leaving the user unchanged.
                    strResult = strResult.Substring(1, strResult.Length - 2);
                    GlobalUtility.myCurrentUser.RegisterationId = strResult;
                    // Handle and id are stored only after a successful post, so a failed post
                    // leaves PNS_Handle unequal to the new id and the next callback posts again.
                    GlobalUtility.myCurrentUser.PNS_Handle = GcmRegistrationId;
                    CurrentUserData.UpdateCurrentUserData(GlobalUtility.myCurrentUser);
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            // Responds to unregistration by calling Register on a new Utility instance.
            Utility utility = new Utility();

            utility.Register();
        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn(MyBroadcastReceiver.TAG, "Recoverable Error: " + errorId);

            // Logs the error, then returns whatever the base implementation decides.
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error(MyBroadcastReceiver.TAG, "GCM Error: " + errorId);
        }

        protected override void OnMessage(Context context, Intent intent)
        {
      
        }
    }
}
