using System;
using System.Linq;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Views;
using Plugin.Iconize;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class SessionTests : AppTest
    {
        const string InvalidSession = "{\"Action\":\"InvalidSession\"}";

        [Fact]
        public void InvalidSessionCallbackRefreshesAndReloadsAndSecondTimeReturnsToLogin()
        {
            var page = SignIn();
            var expired = false;
            var web = WebView(page);
            // The responder plays the page. When the app calls AppSessionInvalid with an argument,
            // the page answers with another invalid-session callback. The initial check reports
            // "expired" only once the flag is set, so the first round ends in a reload and the
            // second in logout.
            var scripts = Scripts(page, script =>
            {
                if (script.StartsWith("AppSessionInvalid('"))
                    web.CallLocalCallback("AppSessionInvalid", InvalidSession);
                return script == "AppSessionInvalidInitial()" && expired ? "expired" : null;
            });
            Host.Invoke(() => web.CallLocalCallback("AppSessionInvalid", InvalidSession));
            WaitFor(() => scripts.Contains("AppSessionInvalidInitial()"), "the reload");
            Assert.IsType<Views.MenuSubViews.MasterDetailPageMain>(CurrentPage);

            expired = true;
            Host.Invoke(() => web.CallLocalCallback("AppSessionInvalid", InvalidSession));
            WaitFor(() => CurrentPage is LoginPage, "the login page");
            Assert.Contains("AppSessionInvalid('expired')", scripts);
        }

        [Fact]
        public void UnknownSessionSignsInAgainAndLogsOutWhenThatFails()
        {
            SignIn();
            var oldSession = App.CurrentUser.SessionId;
            StartServer();
            // A fresh server does not know the old session, so the check fails, and the app must
            // sign in again with the stored account to get a new session id.
            Assert.False(App.CheckSession().Result);
            Assert.NotEqual(oldSession, App.CurrentUser.SessionId);
            Assert.True(Services.SessionService.IsSessionValid(App.CurrentUser.UserIdGuid, App.CurrentUser.SessionId).Result);

            // A call that the server answers SessionInvalid signs in again and is sent again with the new session.
            StartServer();
            // The alert icon can only turn visible if the counters were fetched again on the new
            // session, because only the restarted server returns the count of 4.
            EditData(data => data["Users"][0]["UnReadAlertQueueCount"] = 4);
            var page = Host.Invoke(() => ((Xamarin.Forms.NavigationPage)((Views.MenuSubViews.MasterDetailPageMain)CurrentPage).Detail).CurrentPage);
            Tap(Find<IconLabel>(page, "ico_driver"));
            WaitFor(() => Find<IconLabel>(page, "ico_alert_active").IsVisible, "the counters on the new session");

            // The same, when the stored password no longer works: the refresh logs out, with no dialog.
            StartServer();
            // Changing the password on the server makes the automatic sign-in fail. The app must
            // then clear both the user in memory and the stored session.
            EditData(data => data["Users"][0]["Password"] = "changed");
            Tap(Find<IconLabel>(page, "ico_driver"));
            WaitFor(() => CurrentPage is LoginPage, "the login page");
            Assert.Null(App.CurrentUser);
            Assert.Null(Host.Invoke(SQLiteHelper.GetUserSession).SessionId);
        }

        [Fact]
        public void SleepResetsStopwatchesAndResumeAsksPageForSessionAndReloadsWhenInvalid()
        {
            var page = SignIn();
            // Every session-status query is answered "Invalid", so resuming should lead to the
            // reload script.
            var scripts = Scripts(page, script => script.StartsWith("AppSessionStatus(") ? "Invalid" : null);
            var offMainThread = false;
            // Records whether the web view's source was ever changed from a background thread; the
            // test requires that this never happens.
            Host.Invoke(() => WebView(page).PropertyChanged += (sender, e) => offMainThread |= e.PropertyName == "Source" && Xamarin.Forms.Device.IsInvokeRequired);
            Host.Invoke(() =>
            {
                Host.App.SendSleep();
                Assert.False(App.CounterStopWatch.IsRunning || App.SessionStopWatch.IsRunning);
                Assert.Equal(TimeSpan.Zero, App.SessionStopWatch.Elapsed);
                Host.App.SendResume();
                Assert.True(App.CounterStopWatch.IsRunning && App.SessionStopWatch.IsRunning);
            });
            WaitFor(() => scripts.Contains("AppSessionInvalidInitial()"), "the reload");
            // The first script after resume must be the status query, with the current user's guid
            // and session id quoted.
            Assert.Equal($"AppSessionStatus('{App.CurrentUser.UserIdGuid}', '{App.CurrentUser.SessionId}')", scripts.First());
            Assert.False(offMainThread);
        }
    }
}
