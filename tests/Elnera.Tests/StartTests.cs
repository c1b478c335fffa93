using Elnera.Views;
using Xunit;

namespace Elnera.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshDeviceShowsSignInWithItsViewModel()
        {
            TestDevice.New();
            var app = TestDevice.Start();

            var page = Assert.IsType<SignIn>(TestDevice.Shown(app));
            Assert.IsType<UserAuthinticateViewModel>(page.BindingContext);
        }
    }
}
