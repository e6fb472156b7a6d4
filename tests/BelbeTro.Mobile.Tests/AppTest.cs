using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelbeTro.Mobile;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Views;
using BelbeTro.Mobile.Views.MenuSubViews;
using BelbeTro.Stubs.Host;
using BelbeTro.Stubs.Server;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeTro.Mobile.Tests
{
    /// <summary>
    /// Each test gets its own server stand-in on a free port with a copy of its data, a new
    /// SQLite database, and the phone host that starts the app.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected const string WhiteLabel = "com.belbetro.mobile.demo";
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "belbetro-test-" + Guid.NewGuid().ToString("N"));
        protected ApiServer Server;
        protected readonly PhoneHost Host;

        protected AppTest()
        {
            Directory.CreateDirectory(DataDir);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ServerData")))
                File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
            StartServer();
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            Plugin.Permissions.CrossPermissions.Current.SetStatus<Plugin.Permissions.LocationWhenInUsePermission>(Plugin.Permissions.Abstractions.PermissionStatus.Granted);
            Plugin.Permissions.CrossPermissions.Current.SetStatus<Plugin.Permissions.StoragePermission>(Plugin.Permissions.Abstractions.PermissionStatus.Granted);
            Plugin.Geolocator.CrossGeolocator.Current.SetPosition(null);
            App.SetWhiteLabel(WhiteLabel);
            Host = new PhoneHost(Path.Combine(DataDir, "files"));
            NewDatabase();
        }

        /// <summary>A new server on the same data, which knows no session.</summary>
        protected void StartServer()
        {
            Server?.App.StopAsync().Wait();
            Server = new ApiServer(new[] { "--urls", "http://127.0.0.1:0" }, DataDir);
            Server.App.StartAsync().Wait();
            Settings.BaseUrl = Server.App.Urls.First() + "/";
        }

        /// <summary>
        /// A fresh install: no database, and the login language pack fetched from the server.
        /// </summary>
        protected void NewDatabase()
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TreedTrackingDb.db3"));
            Host.Invoke(() => SQLiteHelper.GetAllLangPackData(true));
        }

        public void Dispose()
        {
            Host.Dispose();
            Server.App.StopAsync().Wait();
            Directory.Delete(DataDir, true);
        }

        /// <summary>Changes the server's data file, as editing it while the server runs.</summary>
        protected void EditData(Action<JObject> edit)
        {
            var file = Path.Combine(DataDir, "data.json");
            var data = JObject.Parse(File.ReadAllText(file));
            edit(data);
            File.WriteAllText(file, data.ToString());
        }

        protected void WaitFor(Func<bool> condition, string what)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; Thread.Sleep(20))
                if (Host.Invoke(condition))
                    return;
            Assert.Fail("timed out waiting for " + what);
        }

        protected Page CurrentPage => ((NavigationPage)Host.App.MainPage).CurrentPage;

        /// <summary>Starts the app and signs in through the login page.</summary>
        protected MainPage SignIn(string username = "driver", string password = "driver123")
        {
            Host.Start(WhiteLabel);
            Host.Invoke(() =>
            {
                var model = (ViewModels.LoginViewModel)CurrentPage.BindingContext;
                model.UserAccounts.Username = username;
                model.UserAccounts.Password = password;
                model.LoginCommand.Execute(null);
            });
            WaitFor(() => CurrentPage is MasterDetailPageMain, "the main screen");
            return Host.Invoke(() => (MainPage)((NavigationPage)((MasterDetailPageMain)CurrentPage).Detail).CurrentPage);
        }

        protected FormsWebView WebView(MainPage page) => Host.Invoke(() => page.FindByName<FormsWebView>("mp_webview"));

        protected T Find<T>(Element element, string name) where T : Element => Host.Invoke(() => element.FindByName<T>(name));

        protected void Tap(View view) => Host.Invoke(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));

        protected AlertDialogView Dialog => (AlertDialogView)PopupNavigation.Instance.PopupStack.Last().Content;

        /// <summary>Waits for a dialog and gives its text.</summary>
        protected string DialogText()
        {
            WaitFor(() => PopupNavigation.Instance.PopupStack.Count > 0, "a dialog");
            return Host.Invoke(() => Dialog.FindByName<Label>("TitleLabel").Text);
        }

        /// <summary>Taps the top dialog's button and waits for the dialog to close.</summary>
        protected void CloseDialog()
        {
            DialogText();
            var dialog = Host.Invoke(() => Dialog);
            Host.Invoke(() => ((IButtonController)dialog.FindByName<Button>("OKButton")).SendClicked());
            WaitFor(() => !PopupNavigation.Instance.PopupStack.Any(popup => popup.Content == dialog), "the dialog to close");
        }

        /// <summary>Lets the site answer the scripts injected into the page's web view, and records them.</summary>
        protected List<string> Scripts(MainPage page, Func<string, string> answer = null)
        {
            var scripts = new List<string>();
            Host.Invoke(() => WebView(page).ScriptHandler = script => { scripts.Add(script); return answer?.Invoke(script); });
            return scripts;
        }
    }
}
