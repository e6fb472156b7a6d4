/*
 * Sets up the Xamarin.Forms application, chooses its first page and tracks session state. The
 * constructor stores the white label, re-checks connectivity whenever it changes, and opens either
 * the login page or the master-detail main page. The lifecycle hooks start the two stopwatches on
 * start and resume and reset them on sleep; resume also sends a "CheckWebViewSession" message.
 * Refresh_DetailsAsync relies on CheckSession, which returns true when the user must go back to
 * login. In that case, or on any exception, Refresh_DetailsAsync resets the stopwatches and puts a
 * fresh login page in place.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Interfaces;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views;

using Xamarin.Forms;
using Plugin.Connectivity;
using BelbeTro.Mobile.Views.MenuSubViews;
using BelbeTro.MobileClient.Entities;

namespace BelbeTro.Mobile
{
    public partial class App : Application
    {
        public static bool LoadLoginPage = true;
        /// <summary>
        /// Every read calls SQLiteHelper.GetUser(false) again, so callers get the stored user at
        /// that moment rather than a cached object.
        /// </summary>
        public static SQLUser CurrentUser
        {
            get { return SQLiteHelper.GetUser(false); }
            set { }
        }

        public static Code.Entities.AlertNotification NotificationIntent = new Code.Entities.AlertNotification();
        public static String FirebaseToken;

        /// <summary>
        /// Both stopwatches are started by StartStopWatches and stopped and zeroed together by
        /// SleepStopWatches.
        /// </summary>
        public static Stopwatch CounterStopWatch = new Stopwatch();
        public static Stopwatch SessionStopWatch = new Stopwatch();

        /// <summary>
        /// HeaderPadding and MenuPadding on iOS both return this mutable field, while
        /// iOSDefaultPadding keeps the same starting values separately.
        /// </summary>
        public static Thickness iOSPadding = new Thickness(10, 25, 10, 5);
        public static Thickness iOSDefaultPadding = new Thickness(10, 25, 10, 5);
        public static Thickness DroidPadding = new Thickness(10, 5, 10, 3);

        /// <summary>
        /// iOS gets the 25-unit top inset from iOSPadding; every other platform gets DroidPadding.
        /// </summary>
        public static Thickness HeaderPadding
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS) {
                    return iOSPadding;
                } else {
                    return DroidPadding;
                }
            }
        }
        /// <summary>
        /// Off iOS the menu has no padding at all.
        /// </summary>
        public static Thickness MenuPadding
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS) {
                    return iOSPadding;
                } else {
                    return new Thickness(0);
                }
            }
        }

        public App(string whitelabel)
        {
            InitializeComponent();
            Settings.WhiteLabel = whitelabel;

            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Util.CheckConnectivity();
            };

            NavigationPage nav;
            // The flag is read only here, so it must be set before the App is constructed to
            // change the first page.
            if (LoadLoginPage)
            {
                nav = new NavigationPage(new LoginPage());
                nav.BarTextColor = Util.GetStatusBarTextColor();
            }
            else
            {
                nav = new NavigationPage(new MasterDetailPageMain());
                nav.BarTextColor = Util.GetStatusBarTextColor();
            }

            MainPage = nav;
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            StartStopWatches();
        }  

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            SleepStopWatches();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            StartStopWatches();
            MessagingCenter.Send<App>(this, "CheckWebViewSession");
        }

        internal static void SleepStopWatches()
        {
            // Reset both stops and zeroes the timers, so after a resume the timing starts again
            // from zero.
            CounterStopWatch.Reset();
            SessionStopWatch.Reset();
        }

        internal static void StartStopWatches()
        {
            // OnStart and OnResume both call this; the guards leave an already running stopwatch
            // untouched.
            if (!CounterStopWatch.IsRunning)
            {
                CounterStopWatch.Start();
            }

            if (!SessionStopWatch.IsRunning)
            {
                SessionStopWatch.Start();
            }
        } 

        public static void SetWhiteLabel(string whitelabel)
        {
            Settings.WhiteLabel = whitelabel;
        }

        public static async Task Refresh_DetailsAsync()
        {
            try
            {
                // The alert is suppressed here; on true the logout is reported with the
                // user-session-expired reason before the login page replaces MainPage.
                if(await CheckSession(true))
                {
                    await LoginService.Logout(CurrentUser.UserIdGuid, (int)BelbeTro.MobileClient.Enumerations.WebService.LogoutType.LOGOUT_REASON_USER_SESSION_EXPIRED);
                    SleepStopWatches();
                    Application.Current.MainPage = new NavigationPage(new LoginPage()) { BarTextColor = Util.GetStatusBarTextColor() };
                }
            }
            catch
            {
                // Any failure, including one from the logout call, still ends on the login page.
                SleepStopWatches();
                Application.Current.MainPage = new NavigationPage(new LoginPage()) { BarTextColor = Util.GetStatusBarTextColor() };
            }
        }

        /// <summary>
        /// Returns true to mean "send to login". It is true at once when offline, and also when the
        /// stored session or either id is missing. It is false when the server accepts the session.
        /// Otherwise it logs in again with the stored username and the secure-storage password, and
        /// returns that login's Error flag.
        /// </summary>
        public static async Task<Boolean> CheckSession(bool suppressmsg = false)
        {
            Boolean directToLogin = true;

            if (CrossConnectivity.Current.IsConnected == false) { return directToLogin; }

            
            try
            {
                var userSession = SQLiteHelper.GetUserSession();

                if (userSession != null && userSession.UserIdGuid != null && userSession.SessionId != null)
                {

                    if (await SessionService.IsSessionValid(userSession.UserIdGuid, userSession.SessionId))
                    {
                        directToLogin = false;
                        return directToLogin;
                    }
                    else
                    {
                        var user = SQLiteHelper.GetUser();
                        directToLogin = (await LoginService.Login(user.Username, DependencyService.Get<ISecureStorage>().Get("Password"), (int)BelbeTro.MobileClient.Enumerations.WebService.LogoutType.LOGOUT_REASON_SESSION_EXPIRED)).Error;

                        if (directToLogin && !suppressmsg)
                        {
                            await Util.OpenAlertDialogView(Util.GetLangPackEntry("user.session.expired.app", ""), "ok");
                        }
                            
                    }
                }
            }
            catch
            {
                // Any exception while checking or re-logging in counts as needing login.
                directToLogin = true;
                return directToLogin;
            }

            return directToLogin;
        }

        /// <summary>
        /// Returns true only after the awaited dialog call completes.
        /// </summary>
        public static async Task<Boolean> AlertMe(string message)
        {
            await Util.OpenAlertDialogView(message, "OK");

            return true;
        }
    }
}
