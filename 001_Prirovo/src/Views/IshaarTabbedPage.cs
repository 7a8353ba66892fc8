using Xamarin.Forms;

namespace Prirovo.Views
{
    /// <summary>
    /// The signed-in user's home: the chats and the visit requests.
    /// </summary>
    public class IshaarTabbedPage : TabbedPage
    {
        public IshaarTabbedPage()
        {
            Children.Add(new ChatListPage());
            Children.Add(new VisitView());
        }
    }
}
