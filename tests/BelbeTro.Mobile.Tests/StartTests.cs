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
        }

        [Fact]
        public void SignInOpensMainScreen()
        {
            var page = SignIn();
            Assert.Equal("driver", App.CurrentUser.Username);
            WaitFor(() => WebView(page).IsVisible, "the page to load");
        }
    }
}
