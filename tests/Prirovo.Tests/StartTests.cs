using Prirovo.Views;
using Xunit;

namespace Prirovo.Tests
{
    public class StartTests : TestPhone
    {
        [Fact]
        public void NoStoredUserOpensTheLoginPage()
        {
            Launch();
            Assert.IsType<LoginPageView>(CurrentPage);
        }
    }
}
