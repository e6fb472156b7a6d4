/*
 * Checks how the app behaves when the connection drops, when the session is checked offline and
 * when the server is in maintenance. Each test drives the app on the host's main thread and
 * changes the server's data between steps. It then reads the dialogs and pages that appear.
 */
using BelbeTro.Mobile.Views;
using Plugin.Connectivity;
using Plugin.Iconize;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class ConnectionTests : AppTest
    {
        [Fact]
        public void DroppedConnectionStopsWatchesAndRetriesUntilItReturns()
        {
            Host.Start(WhiteLabel);
            Host.Invoke(() => CrossConnectivity.Current.IsConnected = false);
            // Before sign-in the dialog comes from the Dutch pack, and its OK button reads as a
            // retry.
            Assert.Equal("Er is geen internetverbinding.", DialogText());
            Assert.Equal("Opnieuw", Host.Invoke(() => Dialog.FindByName<Button>("OKButton").Text));
            Assert.False(App.CounterStopWatch.IsRunning || App.SessionStopWatch.IsRunning);
            // Even with the connection gone, CheckSession still returns true here.
            Assert.True(App.CheckSession().Result);

            // Closing the dialog while still offline brings the same dialog back, so it retries
            // until connectivity returns.
            CloseDialog();
            Assert.Equal("Er is geen internetverbinding.", DialogText());
            Host.Invoke(() => CrossConnectivity.Current.IsConnected = true);
            CloseDialog();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.True(App.CounterStopWatch.IsRunning && App.SessionStopWatch.IsRunning);
        }

        [Fact]
        public void OfflineSessionCheckSendsUserToLoginPage()
        {
            SignIn();
            Host.Invoke(() => CrossConnectivity.Current.IsConnected = false);
            Host.Invoke(() => App.Refresh_DetailsAsync());
            WaitFor(() => CurrentPage is LoginPage, "the login page");
            Host.Invoke(() => CrossConnectivity.Current.IsConnected = true);
            // Going back online and closing the dialog leaves no popup open for the next test.
            CloseDialog();
        }

        [Fact]
        public void MaintenanceShowsMessageAndRetriesTheCall()
        {
            var page = SignIn();
            // The alert count of 5 only shows once the retried call gets past maintenance.
            EditData(data => { data["Maintenance"]["IsMaintenanceMode"] = true; data["Users"][0]["UnReadAlertQueueCount"] = 5; });
            Tap(Find<IconLabel>(page, "ico_driver"));
            // After sign-in, this user's texts are English, unlike the Dutch dialog shown before
            // sign-in.
            Assert.Equal("The service is down for maintenance.", DialogText());
            Assert.Equal("Retry", Host.Invoke(() => Dialog.FindByName<Button>("OKButton").Text));
            EditData(data => data["Maintenance"]["IsMaintenanceMode"] = false);
            CloseDialog();
            WaitFor(() => page.FindByName<IconLabel>("ico_alert_active").IsVisible, "the retried counters");
        }
    }
}
