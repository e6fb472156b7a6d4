/*
 * Backs the login page: its four commands switch between the login form and the forgot-password
 * form, and call LoginService. Every property setter goes through Set, so each change raises
 * PropertyChanged for the bound view. A login or reset call is wrapped in SetBusy(true) and
 * SetBusy(false). A good login replaces the app's main page; any server message is a language-pack
 * code that is looked up before it is shown in a dialog.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BelbeTro.Mobile.Interfaces;
using BelbeTro.Mobile.Models;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views.MenuSubViews;
using Xamarin.Forms;

namespace BelbeTro.Mobile.ViewModels
{
    /// <summary>
    /// The login page: the login form, or the forgot-password form with Back and Submit; the form
    /// hides and the spinner runs while a call to the server is out.
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only ShowForm changes this value, to 1 or 0. It starts at 1 so the login form is what
        /// shows first.
        /// </summary>
        double _showLogin = 1;
        bool _showLoginButton = true, _showForgotPassword, _showLoginForm = true, _aiIsBusy;

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await Login());
            ForgotPassword = new Command(() => ShowForm(false));
            SubmitCommand = new Command(async () => await Submit());
            BackCommand = new Command(() => ShowForm(true));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string BaseColor => Settings.BaseColor;
        public string LoginIconHeight => Settings.LoginIconHeight;
        public string LoginIconWidth => Settings.LoginIconWidth;

        public string txtUsername => Util.GetLangPackEntry("app.login.username", "Username");
        public string txtPassword => Util.GetLangPackEntry("app.login.password", "Password");
        public string txtLogin => Util.GetLangPackEntry("app.login.login", "Login");
        public string txtBack => Util.GetLangPackEntry("app.login.back", "Back");
        public string txtSubmit => Util.GetLangPackEntry("app.login.submit", "Submit");
        public string txtForgotPassword => Util.GetLangPackEntry("app.login.forgotpassword", "Forgot password?");

        /// <summary>
        /// DependencyService is asked for IAppVersion on every read. For example, version "1.0.0"
        /// and build "0" give "v1.0.0 (0)".
        /// </summary>
        public string AppVersion
        {
            get
            {
                var appVersion = DependencyService.Get<IAppVersion>();
                return string.Format("v{0} ({1})", appVersion.GetVersion(), appVersion.GetBuild());
            }
        }

        public UserAccounts UserAccounts { get; } = new UserAccounts();

        public double ShowLogin { get => _showLogin; set => Set(ref _showLogin, value); }
        public bool ShowLoginButton { get => _showLoginButton; set => Set(ref _showLoginButton, value); }
        public bool ShowForgotPassword { get => _showForgotPassword; set => Set(ref _showForgotPassword, value); }
        public bool ShowLoginForm { get => _showLoginForm; set => Set(ref _showLoginForm, value); }
        public bool AIIsBusy { get => _aiIsBusy; set => Set(ref _aiIsBusy, value); }

        public ICommand LoginCommand { get; }
        public ICommand ForgotPassword { get; }
        public ICommand SubmitCommand { get; }
        public ICommand BackCommand { get; }

        async Task Login()
        {
            SetBusy(true);
            var result = await LoginService.Login(UserAccounts.Username, UserAccounts.Password, 0);
            // Busy is cleared before the result is checked, so the form comes back whether the
            // login failed or succeeded.
            SetBusy(false);
            if (!result.Error)
            {
                // Setting MainPage drops the login page. The new root wraps the menu page in a
                // NavigationPage whose bar text uses the status-bar color.
                Application.Current.MainPage = new NavigationPage(new MasterDetailPageMain()) { BarTextColor = Util.GetStatusBarTextColor() };
            }
            else
            {
                await Util.OpenAlertDialogView(Util.GetLangPackEntry(result.Message));
            }
        }

        async Task Submit()
        {
            SetBusy(true);
            var result = await LoginService.ForgotPassword(UserAccounts.Username);
            SetBusy(false);
            // The dialog is awaited before ShowForm(true), so the form goes back to login after
            // the user has seen the message, whether the reset worked or not.
            await Util.OpenAlertDialogView(Util.GetLangPackEntry(result.Message));
            ShowForm(true);
        }

        void ShowForm(bool login)
        {
            // With login true this gives 1, true, false; with login false it gives 0, false, true.
            // The two forms are never shown together.
            ShowLogin = login ? 1 : 0;
            ShowLoginButton = login;
            ShowForgotPassword = !login;
        }

        void SetBusy(bool busy)
        {
            AIIsBusy = busy;
            // The form is always the opposite of the spinner, so both are never visible at once.
            ShowLoginForm = !busy;
        }

        /// <summary>
        /// PropertyChanged is raised even when the value is unchanged. CallerMemberName supplies
        /// the calling property's name.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
