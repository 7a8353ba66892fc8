/*
 * A page listing the users stored on this device. Each time it appears it reloads them and sets
 * each user's unreadMessages from MessageDatabase before binding the list. Tapping a user opens a
 * ChatRoomPage for that user. The static instance points at the last page built, so other code can
 * call its RefreshListView.
 */
using Prirovo.LanguageResources;
using Prirovo.LocalDatabase;
using Prirovo.Models;
using Prirovo.ViewCells;
using Xamarin.Forms;

namespace Prirovo.Views
{
    /// <summary>
    /// The users known on this device, each with the number of messages not read from them.
    /// </summary>
    public class ChatListPage : ContentPage
    {
        public static ChatListPage instance;

        readonly ListView UsersListView = new ListView { ItemTemplate = new DataTemplate(typeof(ChatListViewCell)) };

        public ChatListPage()
        {
            instance = this;
            Title = MyLanguage.ChatListPage_Chats;
            UsersListView.ItemTapped += UserTapped;
            Content = UsersListView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshListView();
        }

        public void RefreshListView()
        {
            var users = UsersDatabase.GetUsers();
            // Runs one count query per user; GlobalUtility.myCurrentUser must be set, or this loop
            // throws.
            foreach (var user in users)
                user.unreadMessages = MessageDatabase.numberOfUnreadMessages(GlobalUtility.myCurrentUser.userId, user.Id);
            UsersListView.ItemsSource = users;
        }

        async void UserTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same user be tapped again.
            UsersListView.SelectedItem = null;
            var user = (User)e.Item;
            await Navigation.PushAsync(new ChatRoomPage(user.Id, user.FullName));
        }
    }
}
