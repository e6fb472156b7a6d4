/*
 * Exercises app services through the shared test host: a themed alert dialog, push-token updates,
 * remote exception logging and a notification intent opened at sign-in. Each test signs in or
 * calls the service directly, runs UI work through Host.Invoke, and then checks either the app's
 * state or what the fake server recorded.
 */
using System;
using System.Linq;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class ServiceTests : AppTest
    {
        [Fact]
        public void DialogShowsThemedMessageAndReturnsWhenTapped()
        {
            SignIn();
            // The returned task stands for the open dialog, so the test can check that it finishes
            // only after the dialog is closed.
            var closed = Host.Invoke(() => Util.OpenAlertDialogView("Parcel delivered"));
            Assert.Equal("Parcel delivered", DialogText());
            Host.Invoke(() =>
            {
                Assert.Equal("OK", Dialog.FindByName<Button>("OKButton").Text);
                Assert.Equal(Color.FromHex("#ffffff"), Dialog.FindByName<Label>("TitleLabel").TextColor);
            });
            // Before the button is tapped, the task must still be pending, which shows the caller
            // really waits on the user.
            Assert.False(closed.IsCompleted);
            CloseDialog();
            WaitFor(() => closed.IsCompleted, "the dialog's task");
        }

        [Fact]
        public void PushTokenIsSentAndKept()
        {
            SignIn();
            var guid = App.CurrentUser.UserIdGuid;
            Host.Invoke(() => SessionService.FirebaseTokenUpdate(guid, "token-1"));
            WaitFor(() => App.FirebaseToken == "token-1", "the token");
            Assert.Equal("token-1", Server.FirebaseTokens[guid]);
        }

        [Fact]
        public void ExceptionReachesServerLogAndIsDroppedWhenServerIsDown()
        {
            // Wait makes the log request finish before the server's log is read, so Single sees
            // exactly one entry.
            LoggingService.LogException(new InvalidOperationException("scanner jammed")).Wait();
            Assert.Contains("scanner jammed", Server.ExceptionLog.Single());
            Server.App.StopAsync().Wait();
            // With the server stopped, the log task must still end within ten seconds; Wait
            // rethrows a fault, so this also asserts that the failure is swallowed.
            Assert.True(LoggingService.LogException(new InvalidOperationException("lost")).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void NotificationIntentOpensItsAlertOnce()
        {
            // The intent is set before signing in because the main page reads it while it loads.
            App.NotificationIntent = new Code.Entities.AlertNotification { AlertId = 5, AlertQueueId = 9 };
            var page = SignIn();
            Assert.EndsWith("&alertQueueId=9", Host.Invoke(() => WebView(page).Source));
            Assert.StartsWith("https://demo.belbetro.test/app/alertNotifications/alerts?", Host.Invoke(() => WebView(page).Source));
            // The flag is cleared once the alert page is opened, so a later load does not open the
            // same alert again.
            Assert.False(App.NotificationIntent.IsNotification);
        }
    }
}
