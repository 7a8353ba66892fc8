/*
 * Runs the app's messaging end to end on the TestPhone device against the test server. The staff
 * side creates a message, and it is delivered either as a push to MyGcmListenerService or through
 * a direct MessageHandler call. The tests then check the local database, the open chat page, the
 * phone's notifications, and whether the server still lists the message as not received. Push
 * serializes a payload to JSON in a Bundle under a key and hands it to the service that the phone
 * starts. Checks on work the app finishes later poll with WaitFor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.StandIn;
using Newtonsoft.Json;
using Prirovo.Droid.GcmNotifications;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.ViewCells;
using Prirovo.Views;
using Xamarin.Forms;
using Xunit;

namespace Prirovo.Tests
{
    public class MessagingTests : TestPhone
    {
        /// <summary>
        /// The key tells the listener what the payload is: "message" for a chat message, or
        /// "SystemMessage" for a status change of a message already sent.
        /// </summary>
        static void Push(string key, object payload)
        {
            var data = new Bundle();
            data.Put(key, JsonConvert.SerializeObject(payload));
            ((MyGcmListenerService)Phone.StartService(typeof(MyGcmListenerService))).OnMessageReceived("gcm", data);
        }

        /// <summary>
        /// The chat room is opened with the other user's id as both arguments.
        /// </summary>
        static void OpenChat(string id) => Ui(() => Application.Current.MainPage.Navigation.PushAsync(new ChatRoomPage(id, id)));

        [Fact]
        public async Task APushedMessageIsStoredShownNotifiedAndReported()
        {
            var me = await SignIn("966500000003");
            // An older attachment with server id 50 is stored first, so the later message's
            // attachment must be found by its own id rather than this one.
            AttachmentDatabase.AddAttachmentData(new Attachment { ServerAttachmentId = 50, FileName = "older.pdf" });
            Launch();
            OpenChat("staff-1");
            var message = await StaffMessage("staff-1", me.userId, "see this", 1);

            Push("message", message);
            // The pushed message shows up in the open chat room with staff-1.
            WaitFor(() => ChatRoomPage.instance.Messages.Count == 1);
            // Handling a JSON copy of the same message again must not store it twice, and the
            // stored one is expected to be marked read.
            await new MyGcmListenerService().MessageHandler(JsonConvert.DeserializeObject<Message>(JsonConvert.SerializeObject(message)));
            Assert.Single(MessageDatabase.GetUserMessages(me.userId, "staff-1"));
            Assert.True(MessageDatabase.getMessageByServerId(message.MessageId).isRead);
            // A message to a group is stored unread and stays out of the open one-to-one chat,
            // which still holds one message.
            await new MyGcmListenerService().MessageHandler(new Message { MessageId = 9001, SenderId = "staff-1", ReceiverId = "group-1", ReceiverType = "Group", MessageType = "Text", MessageContent = "to the group" });
            Assert.Single(ChatRoomPage.instance.Messages);
            Assert.False(MessageDatabase.getMessageByServerId(9001).isRead);
            // The sender's profile is expected in UsersDatabase under the name "Support Desk".
            Assert.Equal("Support Desk", UsersDatabase.GetUserById("staff-1").FullName);
            var again = await StaffMessage("staff-1", me.userId, "and again", 1);
            await new MyGcmListenerService().MessageHandler(again);
            // The attachment of "again" is found through its stored message's local AttachmentId
            // and is named welcome.jpg. The file is then expected under Ishaar/Attachments on
            // external storage.
            Assert.Equal("welcome.jpg", AttachmentDatabase.GetMessageAttachment(MessageDatabase.getMessageByServerId(again.MessageServerId).AttachmentId).FileName);
            WaitFor(() => File.Exists(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Ishaar", "Attachments", "welcome.jpg")));
            // The server marks a message Received only through its Received or Read endpoint, so
            // its absence from NotReceived shows that the app reported it.
            Assert.False(await NotReceived(message.MessageId));
            Assert.Contains(Ui(() => (IEnumerable<User>)((ListView)ChatListPage.instance.Content).ItemsSource), u => u.Id == "staff-1");

            // The first notification is expected to carry the sender's name and the latest text.
            // Sending its intent should open that chat.
            var notification = Phone.Notifications[0];
            Assert.Equal(("Support Desk", "and again"), (notification.Title, notification.Text));
            notification.ContentIntent.Send();
            Phone.Ui.WaitIdle();
            Assert.Equal("staff-1", Assert.IsType<ChatRoomPage>(CurrentPage).id);
        }

        [Fact]
        public async Task APushIsStoredWhenTheServerLacksItsSenderOrAttachment()
        {
            var me = await SignIn("966500000005");
            Launch();
            // The server returns 404 for the unknown user staff-9, yet the message must still be
            // stored with its content.
            var stranger = await StaffMessage("staff-9", me.userId, "who am I");
            await new MyGcmListenerService().MessageHandler(stranger);
            Assert.Equal("who am I", MessageDatabase.getMessageByServerId(stranger.MessageServerId).MessageContent);

            // The server answers 404 for attachment 999, so the message is kept with no local
            // attachment.
            var lost = await StaffMessage("staff-1", me.userId, "lost file", 999);
            await new MyGcmListenerService().MessageHandler(lost);
            Assert.Null(AttachmentDatabase.GetMessageAttachment(MessageDatabase.getMessageByServerId(lost.MessageServerId).AttachmentId));
        }

        [Fact]
        public async Task ASystemMessageSetsTheStatusOfASentMessage()
        {
            var me = await SignIn("966500000003");
            Launch();
            // A message from me to staff-1 is created on the server. It is then stored locally as
            // already sent, with its server id copied over so the status pushes can find it.
            var sent = await StaffMessage(me.userId, "staff-1", "are you coming?");
            sent.MessageServerId = sent.MessageId;
            MessageDatabase.AddMessageData(sent);
            OpenChat("staff-1");

            // Received and then Read arrive as SystemMessage pushes. Each must update the stored
            // status, and the open chat room must show Read too.
            Push("SystemMessage", new SystemMessage { Action = MessageStatus.Received, Id = sent.MessageServerId });
            Assert.Equal(MessageStatus.Received, MessageDatabase.getMessageByServerId(sent.MessageServerId).Status);
            Push("SystemMessage", new SystemMessage { Action = MessageStatus.Read, Id = sent.MessageServerId });
            Assert.Equal(MessageStatus.Read, MessageDatabase.getMessageByServerId(sent.MessageServerId).Status);
            Assert.Equal(MessageStatus.Read, ChatRoomPage.instance.Messages.Single().Status);
        }

        [Fact]
        public async Task TheGcmRegistrationIsStoredOnTheCurrentUser()
        {
            await SignIn("966500000004");
            Launch();
            // After Launch, the phone's GCM handle is expected on the stored user, together with
            // the registration id the server returned.
            WaitFor(() => CurrentUserData.GetUser().PNS_Handle == Phone.GcmRegistrationId);
            Assert.False(string.IsNullOrEmpty(CurrentUserData.GetUser().RegisterationId));
        }

        [Fact]
        public async Task OnResumeTheMessagesNeverReceivedAreFetched()
        {
            var me = await SignIn("966500000003");
            Launch();
            // The server sends no push for this message, so only the fetch on resume can bring it
            // in.
            var message = await StaffMessage("staff-2", me.userId, "while you were away");

            // On resume the app is expected to fetch NotReceived, store the message, and report it
            // received, which removes it from that list.
            Ui(() => Application.Current.SendResume());
            WaitFor(() => MessageDatabase.getMessageByServerId(message.MessageId)?.MessageContent == "while you were away");
            WaitFor(() => !NotReceived(message.MessageId).Result);
        }

        [Fact]
        public async Task TheChatsListTheUsersAndOpenTheConversationRead()
        {
            var me = await SignIn("966500000004");
            // Fetching staff-1 stores its profile, and a neighbour is added by hand, so the chat
            // list has two users.
            await PrirovoAPI.GetUserById("staff-1");
            UsersDatabase.AddUserData(new User { Id = "neighbour", UserName = "neighbour", FullName = "Neighbour" });
            var message = await StaffMessage("staff-1", me.userId, "unread");
            // Stored under its server id as an unread incoming message, giving staff-1 an unread
            // count of 1.
            message.MessageServerId = message.MessageId;
            MessageDatabase.AddMessageData(message);
            Launch();

            var list = (ListView)ChatListPage.instance.Content;
            var users = Ui(() => ((IEnumerable<User>)list.ItemsSource).ToList());
            // Each row is built from the list's ItemTemplate and bound to its user, to read the
            // unread label and the image source.
            var rows = Ui(() => users.Select(u =>
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = u;
                return (u.Id, cell.FindByName<Label>("UserUnreadMessages").Text, cell.FindByName<Image>("ProfileImage").Source.ToString());
            }).ToList());
            // Sorted by id: the neighbour, with no messages, shows an empty count, and staff-1
            // shows 1.
            Assert.Equal(new[] { ("neighbour", ""), ("staff-1", "1") }, rows.Select(r => (r.Id, r.Text)).OrderBy(r => r.Id));
            // Staff-1's picture is served from the server's /Attach path, while the neighbour,
            // with no picture, gets user.png.
            Assert.EndsWith("/Attach/staff1.png", rows.Single(r => r.Id == "staff-1").Item3);
            Assert.EndsWith("user.png", rows.Single(r => r.Id == "neighbour").Item3);

            // Tapping staff-1's row opens its chat room. Its one message must use the incoming
            // cell, be marked read, and be reported so the server drops it from NotReceived.
            Ui(() => list.NotifyRowTapped(users.FindIndex(u => u.Id == "staff-1"), null));
            var room = Assert.IsType<ChatRoomPage>(CurrentPage);
            var messages = (ListView)room.Content;
            Assert.IsType<IncomingViewCell>(Ui(() => ((DataTemplateSelector)messages.ItemTemplate).SelectTemplate(room.Messages.Single(), messages).CreateContent()));
            Assert.True(MessageDatabase.getMessageByServerId(message.MessageServerId).isRead);
            WaitFor(() => !NotReceived(message.MessageServerId).Result);
        }
    }
}
