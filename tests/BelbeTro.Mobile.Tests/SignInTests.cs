/*
 * Checks sign-in and the login page's forms against the fake server. A successful sign-in must
 * store the user session, profile, menu, logo bytes and language pack in the local database, and
 * keep the plain password out of the database file. The other tests drive the login view model's
 * commands and check the server's message dialogs, the visibility flags, and which user names the
 * server got reset requests for.
 */
using System.Linq;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views;
using BelbeTro.MobileClient.Entities;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void SignInStoresUserSessionMenuLogoAndLanguagePack()
        {
            SignIn();
            Host.Invoke(() =>
            {
                var session = SQLiteHelper.GetUserSession();
                Assert.Equal("6f1c2a9e-3b7d-4c55-9a0e-2d8f4b1c7e01", session.UserIdGuid);
                Assert.Equal(session.SessionId, App.CurrentUser.SessionId);
                var database = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "TreedTrackingDb.db3");
                // The database file is read as text, and that literal must not appear anywhere in
                // it.
                Assert.DoesNotContain("driver123", System.IO.File.ReadAllText(database));
                Assert.Equal(2, App.CurrentUser.ThemeId);
                Assert.Equal("Dana Driver", SQLiteHelper.GetCurrentUserData().DisplayName);
                Assert.Equal(3, SQLiteHelper.GetTopMenu().MenuItems.Count);
                // The stored logo must match the fake server's file byte for byte.
                Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(DataDir, "logo.png")), SQLiteHelper.GetAppLogoBytes());
                Assert.Equal("Jobs", Util.GetLangPackEntry("app.menu.jobs"));
            });
        }

        [Fact]
        public void WrongPasswordShowsServerMessageAndStays()
        {
            Host.Start(WhiteLabel);
            var page = CurrentPage;
            Host.Invoke(() =>
            {
                var model = (ViewModels.LoginViewModel)page.BindingContext;
                model.UserAccounts.Username = "driver";
                model.UserAccounts.Password = "wrong";
                model.LoginCommand.Execute(null);
            });
            // The dialog shows the server's own message, not a fixed app string.
            Assert.Equal("De gebruikersnaam of het wachtwoord klopt niet.", DialogText());
            CloseDialog();
            // After the error the same login page must stay current, with the form still shown.
            Assert.Same(page, CurrentPage);
            Assert.True(Host.Invoke(() => ((ViewModels.LoginViewModel)page.BindingContext).ShowLoginForm));
        }

        [Fact]
        public void ForgotPasswordSubmitSendsUserNameAndBackSendsNothing()
        {
            Host.Start(WhiteLabel);
            var page = CurrentPage;
            var model = (ViewModels.LoginViewModel)page.BindingContext;
            Tap(Find<Label>(page, "lblForgotPassword"));
            Host.Invoke(() =>
            {
                // Opening the reset form hides the password entry by setting its opacity to 0
                // rather than removing it, and it hides the login button.
                Assert.Equal(0, page.FindByName<Entry>("entryPassword").Opacity);
                Assert.False(model.ShowLoginButton);
                Assert.True(model.ShowForgotPassword);
                model.BackCommand.Execute(null);
                Assert.Equal(1, page.FindByName<Entry>("entryPassword").Opacity);
                Assert.True(model.ShowLoginButton);
            });
            // Going back from the reset form must not send any reset request.
            Assert.Empty(Server.PasswordResets);

            Tap(Find<Label>(page, "lblForgotPassword"));
            Host.Invoke(() => { model.UserAccounts.Username = "nobody"; model.SubmitCommand.Execute(null); });
            // An unknown user name gives the server's error, and the login button comes back once
            // the dialog is closed.
            Assert.Equal("Deze gebruikersnaam is niet bekend.", DialogText());
            CloseDialog();
            Assert.True(Host.Invoke(() => model.ShowLoginButton));

            Tap(Find<Label>(page, "lblForgotPassword"));
            Host.Invoke(() => { model.UserAccounts.Username = "driver"; model.SubmitCommand.Execute(null); });
            Assert.Equal("Er is een link gestuurd om uw wachtwoord te herstellen.", DialogText());
            CloseDialog();
            // Only the successful submit reaches the server's list of reset requests.
            Assert.Equal(new[] { "driver" }, Server.PasswordResets);
            Assert.True(Host.Invoke(() => model.ShowLoginButton && !model.ShowForgotPassword));
        }
    }
}
