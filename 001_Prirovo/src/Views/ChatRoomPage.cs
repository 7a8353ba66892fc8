/*
 * A page showing the messages exchanged with one user, loaded once from MessageDatabase into an
 * ObservableCollection bound to the list. Each time it appears it becomes the static instance,
 * marks that user's unread messages read locally, reports each of them to the server and scrolls
 * to the newest message. It clears instance again when it disappears.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.PrirovoApiHttpClient;
using Prirovo.ViewCells;
using Xamarin.Forms;

namespace Prirovo.Views
{
    /// <summary>
    /// The conversation with one user; instance is this page while it is shown.
    /// </summary>
    public class ChatRoomPage : ContentPage
    {
        public static ChatRoomPage instance;

        public string id;
        public ObservableCollection<Message> Messages;

        readonly ListView MessagesListView = new ListView { HasUnevenRows = true, ItemTemplate = new MyDataTemplateSelector() };

        public ChatRoomPage(string id, string roomName)
        {
            this.id = id;
            Title = roomName;
            Messages = MessageDatabase.GetUserMessages(GlobalUtility.myCurrentUser.userId, id);
            MessagesListView.ItemsSource = Messages;
            Content = MessagesListView;
        }

        /// <summary>
        /// Marks the conversation read here and on the server.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            instance = this;
            var userId = GlobalUtility.myCurrentUser.userId;
            // Server ids are read before the local rows are marked read, since afterwards the
            // unread query would return none.
            var unread = MessageDatabase.getUnReadUserMessagesServerId(userId, id, "User");
            MessageDatabase.MarkUserMessagesAsRead(userId, id, "User");
            // Not awaited: each report runs on its own, and a failure only yields a false that
            // nobody reads.
            foreach (var serverId in unread)
                PrirovoAPI.MessageRead(serverId);
            ScrollTolastElement(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            instance = null;
        }

        public void RefreshListView()
        {
            // Setting null first makes the ListView rebind, even though the same collection is
            // assigned again.
            MessagesListView.ItemsSource = null;
            MessagesListView.ItemsSource = Messages;
        }

        public void ScrollTolastElement(bool animated)
        {
            // With no messages there is no item to scroll to, so scrolling is skipped.
            if (Messages.Count > 0)
                MessagesListView.ScrollTo(Messages.Last(), ScrollToPosition.End, animated);
        }
    }
}
