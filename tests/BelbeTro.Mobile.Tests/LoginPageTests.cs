/*
 * Checks that the login page takes its look, banner, version and texts from the white-label
 * settings and from the server's language pack 68. When the server has no such pack, the texts
 * must come from the app itself.
 */
using System.Linq;
using BelbeTro.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    public class LoginPageTests : AppTest
    {
        [Fact]
        public void ShowsWhiteLabelLookBannerVersionAndServerTexts()
        {
            EditData(data => data["LangPacks"]["68"]["app.login.login"] = "Aanmelden");
            // The fresh database ensures the edited pack is fetched at start.
            NewDatabase();
            Host.Start(WhiteLabel);
            var page = CurrentPage;
            Host.Invoke(() =>
            {
                Assert.Equal(Color.FromHex("#1f3b57"), page.BackgroundColor);
                Assert.Equal(120, page.FindByName<Image>("lg_icon").HeightRequest);
                Assert.Equal(160, page.FindByName<Image>("lg_icon").WidthRequest);
                var banner = page.FindByName<Label>("EnvironmentString");
                Assert.True(banner.IsVisible);
                Assert.Equal("dev", banner.Text);
                var username = page.FindByName<Entry>("entryUsername");
                Assert.Equal("logon-entry-dark", username.StyleClass.Single());
                Assert.Equal(Color.FromHex("#263238"), username.BackgroundColor);
                Assert.Equal("Gebruikersnaam", username.Placeholder);
                // LoginViewModel formats IAppVersion as "v{0} ({1})", so version 1.0.0 with build
                // 0 shows as "v1.0.0 (0)".
                Assert.Equal("v1.0.0 (0)", page.FindByName<Label>("lblVersion").Text);
                Assert.Equal("Aanmelden", ((ViewModels.LoginViewModel)page.BindingContext).txtLogin);
            });
        }

        [Fact]
        public void FallsBackToEmbeddedLanguagePackWhenServerHasNone()
        {
            EditData(data => ((Newtonsoft.Json.Linq.JObject)data["LangPacks"]).Remove("68"));
            NewDatabase();
            Host.Start(WhiteLabel);
            // "Inloggen" is neither the server's value nor LoginViewModel's fallback "Login", so
            // it must come from a pack held in the app.
            Assert.Equal("Inloggen", Host.Invoke(() => ((ViewModels.LoginViewModel)CurrentPage.BindingContext).txtLogin));
        }
    }
}
