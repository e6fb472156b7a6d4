/*
 * Checks app start-up: the login page inside a navigation page, the saved white label and running
 * stopwatches, and going straight to the main screen when a stored session exists and the login
 * page is turned off.
 */
using BelbeTro.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void StartShowsLoginPageInNavigationPage()
        {
            Host.Start(WhiteLabel);
            Assert.IsType<LoginPage>(CurrentPage);
            Assert.Equal(WhiteLabel, Settings.WhiteLabel);
            Assert.True(App.CounterStopWatch.IsRunning && App.SessionStopWatch.IsRunning);
            // Constructing the app with a different id must reset the saved white label to an
            // empty string.
            Host.Invoke(() => new App("belbetro.mobile.demo"));
            Assert.Equal("", Settings.WhiteLabel);
        }

        [Fact]
        public void StartWithoutLoginPageOpensMainScreenOnStoredSession()
        {
            SignIn();
            // LoadLoginPage is static, so it is set back before the assertion to keep it from
            // affecting other tests.
            App.LoadLoginPage = false;
            var start = Host.Invoke(() => new App(WhiteLabel).MainPage);
            App.LoadLoginPage = true;
            Assert.IsType<Views.MenuSubViews.MasterDetailPageMain>(((NavigationPage)start).CurrentPage);
        }

    }
}
