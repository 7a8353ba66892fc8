/*
 * Tests the app's local stores for messages, attachments, the signed-in user and visit requests,
 * and the renewal of the access token through PrirovoAPI. The Add helper sets each message's
 * content to its sender id followed by its age in minutes. An expected list such as "sam10",
 * "me5", "sam1" therefore shows both sender and age, and so shows the order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Xunit;

namespace Prirovo.Tests
{
    public class LocalDatabaseTests : TestPhone
    {
        /// <summary>
        /// Dates the message minutesAgo before now and stores it. For example, Add("sam", "me", 10)
        /// gives the content "sam10" and a date ten minutes back.
        /// </summary>
        static Message Add(string from, string to, int minutesAgo, string sendingStatus = SendingStatus.Sent, string receiverType = "User")
        {
            var message = new Message { SenderId = from, ReceiverId = to, ReceiverType = receiverType, messageDate = DateTime.UtcNow.AddMinutes(-minutesAgo), SendingStatus = sendingStatus, MessageContent = from + minutesAgo };
            MessageDatabase.AddMessageData(message);
            return message;
        }

        [Fact]
        public void AConversationIsInDateOrderAndCountsItsUnreadUntilMarkedRead()
        {
            // Three messages pass between me and sam, two of them from sam. One comes from ali and
            // one goes to a group, so the conversation query must leave out those last two.
            Add("me", "sam", 5);
            Add("sam", "me", 10);
            Add("sam", "me", 1);
            Add("ali", "me", 3);
            Add("sam", "group", 2, receiverType: "Group");

            // Oldest first: sam10, then me5, then sam1, although they were added at 5, 10 and 1
            // minutes.
            Assert.Equal(new[] { "sam10", "me5", "sam1" }, MessageDatabase.GetUserMessages("me", "sam").Select(m => m.MessageContent));
            // Only sam's two messages to me count as unread, and the count comes back as a string.
            Assert.Equal("2", MessageDatabase.numberOfUnreadMessages("me", "sam"));

            MessageDatabase.MarkUserMessagesAsRead("me", "sam", "User");
            // After marking, the count is an empty string rather than "0". Ali's message stays
            // unread, and the group query still returns its one message.
            Assert.Equal("", MessageDatabase.numberOfUnreadMessages("me", "sam"));
            Assert.Equal("1", MessageDatabase.numberOfUnreadMessages("me", "ali"));
            Assert.Single(MessageDatabase.getUnReadGroupMessages("group", "Group"));
        }

        [Fact]
        public void UnsentMessagesAreTheUsersNotSentAndStaleSending()
        {
            // Makes me the current user, whose messages the unsent query is expected to return.
            GlobalUtility.myCurrentUser = new CurrentUser { userId = "me" };
            Add("me", "sam", 0, SendingStatus.NotSent);
            Add("me", "sam", 5, SendingStatus.Sending);
            Add("me", "sam", 1, SendingStatus.Sending);
            Add("me", "sam", 9, SendingStatus.Sent);
            Add("sam", "me", 9, SendingStatus.NotSent);

            // The expected result holds the NotSent message and the five-minute-old Sending one.
            // The Sending one from one minute ago still counts as in progress, the Sent one is
            // left out, and sam's NotSent message is not the user's. The list is sorted because
            // the order is not asserted.
            Assert.Equal(new[] { "me0", "me5" }, MessageDatabase.GetUnsentMessages().Select(m => m.MessageContent).OrderBy(c => c));
        }

        [Fact]
        public void AttachmentsAreFoundByLocalAndServerId()
        {
            // The store gives each attachment a local AttachmentId on add, which the test reads
            // back from second. ServerAttachmentId holds the server's id, and each id has its own
            // lookup.
            AttachmentDatabase.AddAttachmentData(new Attachment { ServerAttachmentId = 70, FileName = "first.pdf" });
            var second = new Attachment { ServerAttachmentId = 80, FileName = "second.jpg" };
            AttachmentDatabase.AddAttachmentData(second);

            Assert.Equal("second.jpg", AttachmentDatabase.GetMessageAttachment(second.AttachmentId).FileName);
            Assert.Equal(second.AttachmentId, AttachmentDatabase.GetMessageAttachmentByServerId(80).AttachmentId);
            // An unknown local id gives a null name.
            Assert.Null(AttachmentDatabase.GetMessageAttachmentName(99));
            // Searching the server id column with a local id finds nothing, so the two kinds of id
            // are never mixed.
            Assert.Null(AttachmentDatabase.GetMessageAttachmentByServerId(second.AttachmentId));
        }

        [Fact]
        public void OneUserIsStoredAndVisitRequestsAreFoundByNumber()
        {
            CurrentUserData.AddCurrentUserData(new CurrentUser { access_token = "key", PhoneNumber = "0500000001" });
            // A second add is refused with false while a user is stored, so only one user is kept
            // until ClearCurrentUserData.
            Assert.False(CurrentUserData.AddCurrentUserData(new CurrentUser { access_token = "key" }));
            CurrentUserData.ClearCurrentUserData();
            CurrentUserData.AddCurrentUserData(new CurrentUser { access_token = "token", PhoneNumber = "0500000002" });
            Assert.Equal("0500000002", GlobalUtility.GetCurrentUser().PhoneNumber);

            VisitRequestDatabase.Add(new VisitRequest { Id = 7, VisitNumber = 1001, Subject = "a" });
            // Both entries share Id 7 but differ in VisitNumber, and both are kept. Lookup goes by
            // number, and the unknown number 1003 gives null.
            VisitRequestDatabase.Add(new VisitRequest { Id = 7, VisitNumber = 1002, Subject = "b" });
            Assert.Equal("b", VisitRequestDatabase.GetVisitRequest(1002).Subject);
            Assert.Null(VisitRequestDatabase.GetVisitRequest(1003));
            Assert.Equal(2, VisitRequestDatabase.GetAll().Count);
        }

        [Fact]
        public async Task AnExpiredOrRefusedTokenIsRenewedWithTheStoredPassword()
        {
            var user = await SignIn("966500000002");
            // Backdating expires makes the token count as expired, so Headers is expected to fetch
            // a new one instead of sending the old.
            user.expires = DateTime.UtcNow.AddMinutes(-1);
            var headers = PrirovoAPI.Headers();
            Assert.NotEqual("Bearer " + user.access_token, headers["Authorization"]);
            // The new token is also saved on the stored user, so the header and CurrentUserData
            // agree.
            Assert.Equal(headers["Authorization"], "Bearer " + CurrentUserData.GetUser().access_token);

            var stored = CurrentUserData.GetUser();
            // The stored token is replaced by one the server never issued, which the server
            // answers with 401. CheckAccessTokenAuthorization is expected to sign in again with
            // the stored password and save a new token.
            stored.access_token = "refused";
            CurrentUserData.ClearCurrentUserData();
            CurrentUserData.AddCurrentUserData(stored);
            await PrirovoAPI.CheckAccessTokenAuthorization();
            Assert.NotEqual("refused", CurrentUserData.GetUser().access_token);
        }
    }
}
