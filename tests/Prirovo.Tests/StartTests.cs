/*
 * Checks what the app starts or shows at launch: a boot broadcast starts the push listener
 * service, and the first page depends on whether a user is stored.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;
using Prirovo.Droid.GcmNotifications;
using Prirovo.Views;
using Xamarin.Forms;
using Xunit;

namespace Prirovo.Tests
{
    public class StartTests : TestPhone
    {
        [Fact]
        public void BootStartsTheGcmListener()
        {
            Phone.Broadcast(new Intent("android.intent.action.BOOT_COMPLETED"));
            Assert.True(Phone.Services.ContainsKey(typeof(MyGcmListenerService)));
        }

        [Fact]
        public void NoStoredUserOpensTheLoginPage()
        {
            Launch();
            Assert.IsType<LoginPageView>(CurrentPage);
        }

        [Fact]
        public async Task StoredUserOpensTheChatsAndVisitsTabs()
        {
            await SignIn("966500000002");
            Launch();
            var tabs = Assert.IsType<IshaarTabbedPage>(CurrentPage);
            // Tabs are read on the UI thread and must be chats first, visits second.
            Assert.Collection(Ui(() => tabs.Children), page => Assert.IsType<ChatListPage>(page), page => Assert.IsType<VisitView>(page));
        }
    }
}
