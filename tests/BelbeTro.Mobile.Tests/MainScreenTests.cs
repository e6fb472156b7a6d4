/*
 * Checks the signed-in main screen: the header logo, icons that depend on user type and
 * impersonation, the web view's links, and the counters' effect on icons, session, theme, menu,
 * logo and language pack. Tests first sign in, then edit the server data so that the next counter
 * call returns new values, and wait for the page to show them. Users are changed directly in the
 * app's database with StoreUser, then a new MainPage is built so that it reads the changed user.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Views;
using BelbeTro.Mobile.Views.MenuSubViews;
using Plugin.Iconize;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class MainScreenTests : AppTest
    {
        const string Site = "https://demo.belbetro.test";

        /// <summary>
        /// Fills a link the way the app does. For example, "/a?u=[userguid]&amp;s=[sessionId]"
        /// becomes Site + "/a?u=" + the current guid + "&amp;s=" + the current session id.
        /// </summary>
        string Filled(string url) => Site + url.Replace("[userguid]", App.CurrentUser.UserIdGuid).Replace("[sessionId]", App.CurrentUser.SessionId);

        bool Visible(MainPage page, string name) => page.FindByName<IconLabel>(name).IsVisible;

        [Fact]
        public void HeaderShowsScaledLogoIconsByUserTypeAndLoadsWelcomePage()
        {
            var page = SignIn();
            WaitFor(() => !page.FindByName<CustomActivityIndicator>("mp_progress").IsVisible, "the spinner to hide");
            // Set before the manager page exists, so its first counter call turns the active alert
            // icon on.
            EditData(data => data["Users"][0]["UnReadAlertQueueCount"] = 1);
            MainPage managerPage = null;
            Host.Invoke(() =>
            {
                Assert.Equal(Filled(Settings.WelcomeUrl), WebView(page).Source);
                Assert.Equal(Color.FromHex("#2e7d32"), page.FindByName<Grid>("HeaderBar").BackgroundColor);
                Assert.True(WebView(page).IsVisible);
                var logo = (StreamImageSource)page.FindByName<Image>("img_menu").Source;
                using (var bitmap = SKBitmap.Decode(logo.Stream(default).Result))
                    Assert.Equal((225, 150), (bitmap.Width, bitmap.Height));
                Assert.True(Visible(page, "ico_driver"));

                var manager = SQLiteHelper.GetCurrentUserData();
                manager.UserTypeId = 16;
                StoreUser(manager);
                // Built after storing type 16, so this page reads that type when it is
                // constructed.
                managerPage = new MainPage(Site);
                Assert.False(Visible(managerPage, "ico_msg"));
                Assert.False(Visible(managerPage, "ico_driver"));
                manager.UserTypeId = 10;
                manager.ImpersonationSettings = new MobileClient.Entities.ImpersonationSettings { CanImpersonate = false };
                StoreUser(manager);
                Assert.False(Visible(new MainPage(Site), "ico_msg"));
                manager.ImpersonationSettings.CanImpersonate = true;
                StoreUser(manager);
                // For type 10, the message icon shows only when CanImpersonate is true.
                Assert.True(Visible(new MainPage(Site), "ico_msg"));
            });
            // The counters keep the message icons hidden from a user of type 16.
            WaitFor(() => Visible(managerPage, "ico_alert_active"), "the counters");
            Host.Invoke(() => Assert.False(Visible(managerPage, "ico_msg") || Visible(managerPage, "ico_msg_active")));
        }

        /// <summary>
        /// Rewrites the stored session entity with the given user, keeping the stored session
        /// token, menu and logo, but with an empty language-pack dictionary.
        /// </summary>
        void StoreUser(MobileClient.Entities.MobileUser user) =>
            SQLiteHelper.SQLStoreUserSessionEntity(new MobileClient.Entities.UserSessionEntity
            {
                CurrentUser = user,
                UserSession = SQLiteHelper.GetUserSession(),
                TopMenu = SQLiteHelper.GetTopMenu(),
                AppLogoBytes = SQLiteHelper.GetAppLogoBytes(),
                LangPacks = new Dictionary<string, string>()
            }, "driver123");

        [Fact]
        public void HeaderIconsLoadTheirPagesAndRefreshCounters()
        {
            var page = SignIn();
            WaitFor(() => Visible(page, "ico_msg_active") && Visible(page, "ico_alert"), "the counters");
            EditData(data => { data["Users"][0]["UnreadMessageCount"] = 0; data["Users"][0]["UnReadAlertQueueCount"] = 4; });

            var spinner = page.FindByName<CustomActivityIndicator>("mp_progress");
            // The tap and the spinner check run in one main-thread action, so the spinner is seen
            // before any later work on the main thread can hide it.
            Assert.True(Host.Invoke(() => { Tap(page.FindByName<IconLabel>("ico_msg")); return spinner.IsVisible && spinner.IsRunning; }));
            Assert.Equal(Filled(Settings.MessagingUrl), Host.Invoke(() => WebView(page).Source));
            WaitFor(() => !spinner.IsVisible, "the spinner to hide");
            // The edited counts (0 unread, 4 alerts) swap which of each icon pair is visible.
            WaitFor(() => Visible(page, "ico_msg") && Visible(page, "ico_alert_active") && !Visible(page, "ico_alert"), "the counters to switch");
            Tap(Find<IconLabel>(page, "ico_alert"));
            // With [alertQueueId] filled as 0, the alert link needs no queue of its own.
            Assert.Equal(Filled(Settings.NotificationUrl.Replace("[alertQueueId]", "0")), Host.Invoke(() => WebView(page).Source));
            Tap(Find<IconLabel>(page, "ico_driver"));
            Assert.Equal(Filled(Settings.DriverAllocationUrl), Host.Invoke(() => WebView(page).Source));
        }

        [Fact]
        public void CountersRotateSessionAndThemeAndRefreshMenuLogoAndLanguagePack()
        {
            var page = SignIn();
            var scripts = Scripts(page);
            var oldSession = App.CurrentUser.SessionId;
            EditData(data =>
            {
                // Zero seconds makes the server renew the session on the next counter call.
                data["SessionRenewSeconds"] = 0;
                data["Users"][0]["User"]["DistributorThemeId"] = 7;
                data["Users"][0]["Menu"]["MenuItems"][0]["Name"] = "Dashboard";
                data["Users"][0]["Menu"]["MenuItems"][0]["LangPack"] = "app.menu.dashboard";
                data["LangPacks"]["67"]["app.menu.dashboard"] = "My dashboard";
            });
            Tap(Find<IconLabel>(page, "ico_msg"));
            WaitFor(() => App.CurrentUser.ThemeId == 7, "the new theme");
            Host.Invoke(() =>
            {
                Assert.NotEqual(oldSession, App.CurrentUser.SessionId);
                Assert.Contains($"AppSessionChanged('{App.CurrentUser.UserIdGuid}', '{oldSession}', '{App.CurrentUser.SessionId}')", scripts);
                // The first item still reads "Home" because this counter call does not ask for the
                // menu.
                Assert.Equal("Home", MenuTexts().First());
                Util.OpenAlertDialogView("Theme 7");
            });
            Assert.False(Services.SessionService.IsSessionValid(App.CurrentUser.UserIdGuid, oldSession).Result);
            Assert.Equal("Theme 7", DialogText());
            // Under theme 7, the dialog title is black.
            Assert.Equal(Color.FromHex("#000000"), Host.Invoke(() => Dialog.FindByName<Label>("TitleLabel").TextColor));
            CloseDialog();

            // The 15-minute tick asks for the menu, the logo and the language pack.
            File.WriteAllBytes(Path.Combine(DataDir, "logo.png"), Png(100, 150));
            // GetCounters is private, so it is called through reflection with both flags true.
            Host.Invoke(() => typeof(MainPage).GetMethod("GetCounters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(page, new object[] { true, true }));
            WaitFor(() => MenuTexts().First() == "My dashboard", "the new menu");
            Host.Invoke(() =>
            {
                Assert.Equal("My dashboard", Util.GetLangPackEntry("app.menu.dashboard"));
                // The stored logo must be exactly the new bytes the server read from logo.png.
                Assert.Equal(Png(100, 150), SQLiteHelper.GetAppLogoBytes());
            });
        }

        static byte[] Png(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        MasterDetailPageMain Main => (MasterDetailPageMain)CurrentPage;

        List<Label> MenuLabels() => Main.FindByName<StackLayout>("MenuList").Children.Cast<Label>().ToList();

        List<string> MenuTexts() => MenuLabels().Select(label => label.Text).ToList();

        [Fact]
        public void MenuListsReachableItemsAndLoadsTappedLink()
        {
            var page = SignIn();
            Tap(Host.Invoke(() => page.FindByName<Grid>("HeaderBar").Children.OfType<IconLabel>().Last()));
            Assert.True(Host.Invoke(() => Main.IsPresented));
            Host.Invoke(() =>
            {
                Assert.Equal(new[] { "Home", "Jobs", "Today", "History" }, MenuTexts());
                // The third item is indented by 15.
                Assert.Equal(15, MenuLabels()[2].Margin.Left);
            });
            Tap(Host.Invoke(() => MenuLabels()[1]));
            // Tapping "Jobs" leaves the menu open, while tapping "Today" below closes it and loads
            // its link.
            Assert.True(Host.Invoke(() => Main.IsPresented));
            Tap(Host.Invoke(() => MenuLabels()[2]));
            Assert.False(Host.Invoke(() => Main.IsPresented));
            Assert.Equal(Filled("/app/jobs/today?userguid=[userguid]&sessionId=[sessionId]"), Host.Invoke(() => WebView(page).Source));
        }

        [Fact]
        public void MenuOfOtherUserUsesItsLanguagePackAndAccess()
        {
            SignIn("manager", "manager123");
            // The manager's menu has three Dutch items, from its own language pack and access.
            Assert.Equal(new[] { "Start", "Beheer", "Gebruikers" }, Host.Invoke(MenuTexts));
        }
    }
}
