/*
 * Receives GCM push payloads and turns them into local chat state, notifications and UI refreshes.
 * OnMessageReceived reads either a "message" extra, deserialized to a Message and passed to
 * MessageHandler, or a "SystemMessage" extra carrying a status change for a stored message.
 * MessageHandler makes sure the sender is in the local users table and fetches attachment
 * metadata, then queues the file download. It stores the message unless its server id is already
 * present, updates an open chat page, posts a notification and acknowledges receipt to the server.
 * Database calls share the connection field, and view updates are posted to MainActivity's UI
 * thread.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Util;
using Prirovo.Droid.Interfaces;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Android.Gms.Gcm;
using Android.OS;

namespace Prirovo.Droid.GcmNotifications
{
    [Service]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
        
    public class MyGcmListenerService : GcmListenerService
    {
        // Shared SQLite connection used by every helper below; it is replaced with a fresh one at
        // the start of each OnMessageReceived.
        SQLiteConnection connection = new SQLITE_Droid().GetConnection();
        public override void OnMessageReceived(string from, Bundle data)
        {
        
            try
            {
          
                connection = new SQLITE_Droid().GetConnection();
                var messageText = data.GetString("message");             
                var SystemMessageText = data.GetString("SystemMessage");

                // A payload carrying both extras is handled only as a chat message; one with
                // neither is ignored.
                if (!string.IsNullOrEmpty(messageText))
                {
                    var newMessage = JsonConvert.DeserializeObject<Message>(messageText);
                    // The returned Task is not awaited, so this method returns once MessageHandler
                    // reaches its first incomplete await, and the rest continues afterwards.
                    MessageHandler(newMessage);
                }
                else if (!string.IsNullOrEmpty(SystemMessageText))
                {
                    SystemMessageHandler(SystemMessageText);
                }
            }
            catch (Java.Lang.Exception e)
            {
            }
        }

        public async Task MessageHandler(Message newMessage)
        {
            try
            {
                Log.Info("WTF", "entered MessageHandler");

              // The sender is put in the local users table before storing and notifying, because
              // SendNotification and GetSenderName read the sender's name from it.
              await CheckingUserAndGroup(newMessage.SenderId, newMessage.ReceiverId, newMessage.ReceiverType);
                if (newMessage.MessageType == "Attachment")
                {
                    await AttachmentHandler(newMessage);
                }

                // The server's id is kept in MessageServerId, which the duplicate check below and
                // later status updates use to look messages up.
                newMessage.MessageServerId = newMessage.MessageId;

                // A message whose server id is already stored is not saved, shown or notified
                // again, so a repeated push produces a single entry.
                if (MessageDatabase.getMessageByServerId(newMessage.MessageServerId, connection) == null)
                {
                    MessageDatabase.AddMessageData(newMessage, connection);


                    UpdateCurrentChat(newMessage);
                    SendNotification(newMessage);
                    // Refreshing the tabs touches Xamarin.Forms pages, so it only runs once Forms
                    // has been initialized.
                    if (Forms.IsInitialized)
                        UpdateTabs(newMessage);
                }
                // This sits outside the duplicate check, so receipt is reported for every handled
                // push, duplicates included.
                await PrirovoAPI.MessageReceived(newMessage.MessageServerId);

            }
            catch (Java.Lang.Exception e)
            {
                Log.Info("WTF", e.StackTrace);
            }
                }

        private async Task AttachmentHandler(Message newMessage)
        {
            // Looks for an attachment already saved under this server id. Only when none exists is
            // its metadata fetched from the API and stored, with ServerAttachmentId copied from
            // the server's AttachmentId.
            var savedAttachment = AttachmentDatabase.GetMessageAttachmentByServerId(newMessage.AttachmentId);

            if (savedAttachment == null)
            {
                HttpResponseMessage response =
                            await MyApiHttpClient.GetAsync("http://" + GlobalUtility.IPAddress + "/api/Attachments/" + newMessage.AttachmentId,
                                                            "",
                                                            PrirovoAPI.Headers(connection));

                if (response.IsSuccessStatusCode)
                {
                    var strResult = MyApiHttpClient.GetHttpResponseMessageContent(response);
                    savedAttachment = JsonConvert.DeserializeObject<Attachment>(strResult);

                    savedAttachment.ServerAttachmentId = savedAttachment.AttachmentId;
                    AttachmentDatabase.AddAttachmentData(savedAttachment, connection);
                }
            }
            // Points the message at the saved attachment's AttachmentId, or at 0 when the fetch
            // failed; with no attachment nothing is downloaded.
            newMessage.AttachmentId = savedAttachment?.AttachmentId ?? 0;
            if (savedAttachment == null)
                return;

            string url = "http://" + GlobalUtility.FileStorageAddres + "/Attachments/" + savedAttachment.FileName;
            string path = "/Ishaar/Attachments/";
            Download(url, path, savedAttachment.FileName);




        }

        // Queues a download of uri into LocalDirPath under external storage using the system
        // DownloadManager. Empty names, names that resolve outside that directory and files that
        // already exist are skipped.
        public void Download(string uri, string LocalDirPath, string filename)
        {
            try
            {
                var baseDir = System.IO.Path.GetFullPath(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + LocalDirPath);
                // The trailing separator makes the prefix check below compare whole directory
                // names, so a sibling such as Attachments2 cannot pass as lying inside
                // Attachments.
                if (!baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    baseDir += System.IO.Path.DirectorySeparatorChar;
                }
                if (string.IsNullOrEmpty(filename))
                {
                    return;
                }
                var targetPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, filename));
                // Rejects names that leave the directory or resolve to the directory itself. With
                // base /x/Ishaar/Attachments/, the name ../a resolves to /x/Ishaar/a and fails
                // StartsWith.
                if (!targetPath.StartsWith(baseDir, StringComparison.Ordinal) || targetPath.Length == baseDir.Length)
                {
                    Android.Util.Log.Error("wtf", "download error: invalid file name " + filename);
                    return;
                }
                // An existing local copy means nothing is queued, so a repeated attachment is
                // downloaded only once.
                if (System.IO.File.Exists(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + LocalDirPath + filename))
                {
                    return;
                }
                var request = new DownloadManager.Request(Android.Net.Uri.Parse(uri));
                System.IO.Directory.CreateDirectory(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + LocalDirPath);
                // DownloadManager writes into the public directory of that name under external
                // storage, the same location created just above.
                request.SetDestinationInExternalPublicDir(LocalDirPath, filename);
                request.AllowScanningByMediaScanner();


                var downloadManager = (DownloadManager)ApplicationContext.GetSystemService(DownloadService);
                // Enqueue returns at once; the system service performs the transfer in the
                // background.
                downloadManager.Enqueue(request);
            }
            catch (Java.Lang.Exception e)
            {
                Android.Util.Log.Error("wtf", "download error " + e.StackTrace);
            }
        }

        private string GetSenderName(Message newMessage)
        {
            // A sender missing from the users table yields a blank User, so the title comes from
            // that object's FullName instead of failing.
            var user = UsersDatabase.GetUserById(newMessage.SenderId, connection) ?? new User();
            return user.FullName;
        }

        private void UpdateCurrentChat(Message newMessage)
        {
            try
            {
                if (Forms.IsInitialized)
                {

                    // When the open chat room is the direct conversation with this sender, the
                    // message is marked read locally and on the server, appended to the page's
                    // list, and the list is redrawn.
                    if (Views.ChatRoomPage.instance != null && Views.ChatRoomPage.instance.id == newMessage.SenderId && newMessage.ReceiverType == "User")
                    {
                        newMessage.isRead = true;
                        MessageDatabase.MarkUserMessagesAsRead(GlobalUtility.myCurrentUser.userId, newMessage.SenderId, "User", connection);
                        PrirovoAPI.MessageRead(newMessage.MessageServerId);
                        Views.ChatRoomPage.instance.Messages.Add(newMessage);
                        // Refreshing and scrolling touch views, so they are posted to
                        // MainActivity's UI thread rather than run on the service's message
                        // thread.
                        MainActivity.instance.RunOnUiThread(() => {
                            Views.ChatRoomPage.instance.RefreshListView();
                            Views.ChatRoomPage.instance.ScrollTolastElement(true);
                        });
                    }
                    else if (Views.ChatRoomPage.instance != null && Views.ChatRoomPage.instance.id == newMessage.ReceiverId && newMessage.ReceiverType == "Group")
                    {
                        newMessage.isRead = true;
                        MessageDatabase.MarkGroupMessagesAsRead(newMessage.ReceiverId, "Group", connection);
                        PrirovoAPI.MessageRead(newMessage.MessageServerId);
                        Views.ChatRoomPage.instance.Messages.Add(newMessage);
                        MainActivity.instance.RunOnUiThread(() => {
                            Views.ChatRoomPage.instance.RefreshListView();
                            Views.ChatRoomPage.instance.ScrollTolastElement(true);
                        });
                    }
                }

            }
            catch (Java.Lang.Exception e)
            {
                Log.Info("WTF", e.StackTrace);
            }
        }

        private void UpdateTabs(Message newMessage)
        {
            try
            {
                if (Views.ChatListPage.instance != null)
                {
                    MainActivity.instance.RunOnUiThread(() => {
                        Views.ChatListPage.instance.RefreshListView();
                    });

                }
            }
            catch (Java.Lang.Exception e)
            {
                Log.Error("WTF", "UpdateTabs " + e.StackTrace);
            }
        }

        private async Task<int> CheckingUserAndGroup(string senderId, string recieverId, string receiverType)
        {
            try
            {

                // Only the sender is checked. An unknown sender's profile is fetched synchronously
                // with WebClient, using the same headers as the other API calls.
                if (!UsersDatabase.findUserById(senderId, connection))
                {

                    var webClient = new System.Net.WebClient();
                    webClient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

                    var headers = PrirovoAPI.Headers(connection);
                    foreach (var header in headers.Keys)
                    {
                        webClient.Headers[header] = headers[header];
                    }

                    webClient.Encoding = System.Text.Encoding.UTF8;
                    var strresult = "";
                    try
                    {
                        strresult = webClient.DownloadString("http://" + GlobalUtility.IPAddress + "/api/Account/UserInfo/" + senderId);
                    }
                    catch (System.Net.WebException)
                    {

                    }
                    webClient.Dispose();

                    // A failed request leaves strresult empty, which Json.NET deserializes to
                    // null, so no user is stored and only a log line is written.
                    var newUser = JsonConvert.DeserializeObject<User>(strresult);
                    await PrirovoAPI.GetUserById(senderId);
                    if (newUser != null)
                    {
                        Log.Info("WTF", JsonConvert.SerializeObject(newUser));
                        UsersDatabase.AddUserData(newUser, connection);
                    }
                    else
                        Log.Info("WTF", "user is null" );
                }
                // The result is always 0; callers await it only to know when it has completed.
                return 0;
            }
            catch (Java.Lang.Exception e)
            {
                Log.Info("WTF", e.StackTrace);
                return 0;
            }
        }

        private void SystemMessageHandler(string SystemMessageText)
        {
            // A system message names a stored message by its server id and carries the new status
            // in Action; unknown ids are ignored.
            var systemMessage = JsonConvert.DeserializeObject<SystemMessage>(SystemMessageText);
            var message = MessageDatabase.getMessageByServerId(systemMessage.Id, connection);
            if (message != null)
                UpdateMessageStatus(message, systemMessage.Action);
        }

        private void UpdateMessageStatus(Message Message, string MessageStatus)
        {
            try
            {
                Message.Status = MessageStatus;
                MessageDatabase.UpdateMessage(Message, connection);
                if (Forms.IsInitialized)
                {
                    // The open room is matched on the message's ReceiverId, so only the
                    // conversation the message was sent to updates its in-memory copy before
                    // redrawing.
                    if (Views.ChatRoomPage.instance != null && Views.ChatRoomPage.instance.id == Message.ReceiverId)
                    {
                        Views.ChatRoomPage.instance.Messages.Where(m => m.MessageId == Message.MessageId).FirstOrDefault().Status = MessageStatus;
                        MainActivity.instance.RunOnUiThread(() =>
                        {
                            Views.ChatRoomPage.instance.RefreshListView();
                        });
                    }
                }

            }
            catch (Java.Lang.Exception)
            {
            }
        }

        private void SendNotification(Message newMessage)
        {
            //Sending notifications
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("connectionPath", connection.DatabasePath);

            // Only direct messages get the sender's id, name, type and active flag as extras; for
            // group messages the intent carries just connectionPath.
            if (newMessage.ReceiverType == "User")
            {
                var user = UsersDatabase.GetUserById(newMessage.SenderId, connection) ?? new User();
                intent.PutExtra("id", newMessage.SenderId);
                intent.PutExtra("roomName", user.FullName);
                intent.PutExtra("type", "User");
                intent.PutExtra("isActive", user.IsActive);
            }

            // ClearTop closes any activities above an existing MainActivity in its task instead of
            // stacking another copy on top.
            intent.AddFlags(ActivityFlags.ClearTop);

            // With request code 0 and UpdateCurrent, all these notifications share one
            // PendingIntent whose extras are replaced by the newest message's; OneShot lets it
            // fire once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            var username = GetSenderName(newMessage);

            var notificationBuilder = new Notification.Builder(this)
                                        .SetSmallIcon(Resource.Drawable.icon)
                                        .SetContentTitle(username)
                                        .SetContentText(newMessage.MessageContent)
                                        .SetAutoCancel(true)
                                        .SetContentIntent(pendingIntent)
                                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            // Notification id 0 is reused, so each new message replaces the previous notification
            // instead of adding another.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        public bool NotifyWithSound = true;

    }
}
