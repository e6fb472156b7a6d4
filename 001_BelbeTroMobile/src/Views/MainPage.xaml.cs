using System;
using System.IO;
using System.Linq;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views.MenuSubViews;
using BelbeTro.MobileClient.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.ImageEdit;

namespace BelbeTro.Mobile.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MainPage : ContentPage
	{
		bool _reloadIsRetry = false;
		bool _showMessageIcon = false;
		int _timerGeneration = 0;
		static bool _lock = false;
		string _url = "";
		public MainPage (string url)
		{
			this._url = url;
            NavigationPage.SetHasNavigationBar(this, false); //get rid of top menu as its not needed
			InitializeComponent ();

            SetHeaderLogo();
            this.GetCounters(false);
            MobileUser user = SQLiteHelper.GetCurrentUserData(); // get user data
            // The message icon is hidden by default in the XAML and is only shown here; user type
            // 16 never gets it, and a user of type 10 who cannot impersonate never gets it either.
            if (user.ImpersonationSettings == null || user.ImpersonationSettings.CanImpersonate
                || (!user.ImpersonationSettings.CanImpersonate && user.UserTypeId != 10))
            {
                if (user.UserTypeId != 16)
                {
                    _showMessageIcon = true;
                    ico_msg.IsVisible = true;
                }
            }

            // The driver allocation icon is likewise hidden by default and is only shown for user
            // type 5.
            if (user.UserTypeId == 5)
            {
                ico_driver.IsVisible = true;
            }

            // The timer is started before the first load so the counter cycle runs even if the
            // page never loads.
            BackgroundTasks();
            Reload(false);
        }       

        #region "Processing"
        private void UpdatePadding()
        {
            HeaderBar.Padding = App.HeaderPadding;
        }

        /// <summary>
        /// Initial check through JS that we are logged in properly on the backend, if we arent then pass user onto reload
        /// </summary>
        private void CheckWebViewSession()
        {
            //if we have an issue reload it        
            Device.BeginInvokeOnMainThread(async () => {
                // The page script receives the user guid and session id as quoted JavaScript
                // string arguments; the site answers "Invalid" when it no longer recognises them.
                var script = String.Format("AppSessionStatus('{0}', '{1}')", App.CurrentUser.UserIdGuid, App.CurrentUser.SessionId);                
                // The answer is awaited on the main thread, since Reload updates UI controls.
                var retval = await mp_webview.InjectJavascriptAsync(script);                
                if (retval == "Invalid")
                {
                    Reload(false);
                }
            });                      
        }

        private async void Reload(bool isRetry = false)
        {
            // This flag decides in jsHandleCallback whether an invalid session triggers one more
            // refresh-and-reload or a return to the login page.
            _reloadIsRetry = isRetry;
            DisplayProgressWebView(true);
            // Calls the base OnAppearing directly, not this class's override, so the
            // MessagingCenter subscriptions are not added a second time.
            base.OnAppearing();
            try
            {
                // Without a session id no navigation happens and the progress spinner shown above
                // stays visible.
                if (App.CurrentUser.SessionId != null)
                {
                    var url = GetURL();
                    // The source is cleared first so that setting the same URL again still
                    // triggers a fresh navigation.
                    mp_webview.Source = "";
                    mp_webview.Source = url;
                }
            }
            catch (Exception e)
            {
                LoggingService.LogException(e);
                await BelbeTro.Mobile.Util.DisplayGenericErrorMessage();
            }
        }

        /// <summary>
        /// Contains a list of background tasks such as reloading the session words via api calls, 
        /// every 15 seconds we check whether a minute has passed and then refresh the counts and session id,
        /// the menu, logo and langpacks are refreshed every 15 minutes
        /// </summary>
        private void BackgroundTasks()
        {           
            // The tick runs every 15 seconds but counters refresh only once the counter stopwatch
            // shows a full minute, so the refresh lands between 60 and 75 seconds after the last
            // restart.
            var generation = ++_timerGeneration;
            Device.StartTimer(new TimeSpan(0, 0, 15), () => {
                // A later start, or the page disappearing, ends this timer; OnAppearing starts a
                // new one.
                if (generation != _timerGeneration)
                    return false;
                if (!_lock)
                {
                    if (App.CounterStopWatch.IsRunning)
                    {
                        if (App.CounterStopWatch.Elapsed.Minutes >= Settings.CounterDefaultTimespan)
                        {                         
                            // _lock is static, so it is shared by every MainPage instance; a
                            // second page's timer skips its tick while this one holds it.
                            _lock = true;
                            // The 15 minute check uses the same minutes component, so menu, logo
                            // and langpacks refresh about every 15 to 16 minutes, piggybacking on
                            // a counter tick.
                            var reload = App.SessionStopWatch.IsRunning && App.SessionStopWatch.Elapsed.Minutes >= Settings.SessionDefaultTimespan;                            
                            // GetCounters is async void and returns at its first await, so _lock
                            // is released below before the server reply arrives; it only guards
                            // the check-and-restart of the stopwatches.
                            GetCounters(includeMenu: reload, includeLangpacks: reload);
                            App.CounterStopWatch.Restart();
                            if (reload)
                            {
                                App.SessionStopWatch.Restart();
                            }
                            _lock = false;
                        }
                    }
                }
                return true; // True to continue the timer 
            });
        }

        /// <summary>
        /// update the url for the webview if we have specifically called to go somewhere within the webview or menu
        /// </summary>
        /// <param name="url"></param>
        public void UpdateUrl(string url)
        {
            _url = url;
            DisplayProgressWebView(true);
            Reload(false);
            GetCounters();   
            App.CounterStopWatch.Restart();
        }

        /// <summary>
        /// Brings back the logo for the mobile app
        /// </summary>
        private void SetHeaderLogo()
        {
            //set the app logo 
            var logoBytes = SQLiteHelper.GetAppLogoBytes();

            using (var imgLogo = CrossImageEdit.Current.CreateImage(logoBytes))
            {
                // Logos not 150 units high are scaled to a height of 150, with width 0 passed to
                // Resize, and re-encoded as PNG; a logo already at that height is shown from the
                // original bytes.
                if (imgLogo.Height != 150)
                {
                    var imagebytes = imgLogo.Resize(0, 150).ToPng();
                    // The stream factory creates a new MemoryStream on each call, so the image
                    // source can be read more than once.
                    ImageSource imgLogoLarge = ImageSource.FromStream(() => new MemoryStream(imagebytes));
                    img_menu.Source = imgLogoLarge;
                }
                else
                {
                    ImageSource imgLogoLarge = ImageSource.FromStream(() => new MemoryStream(logoBytes));
                    img_menu.Source = imgLogoLarge;
                }
            }
        }
        #endregion

        #region "Menu Handlers"
        /// <summary>
        /// This will tell the parent MasterDetail (MenuSubViews/MasterDetailPageMain.xaml.cs) to swap to the menu view
        /// </summary>
        public void ShowMenu(object sender, EventArgs eventArgs)
        {   
            MessagingCenter.Send(this, "ShowMenu");
        }

        /// <summary>
        /// Called by triggering the icon when messages is clicked
        /// </summary>
        public void ShowMessages(object sender, EventArgs eventArgs)
        {
            this._url = string.Format("{0}{1}", App.CurrentUser.UrlCurrent, Settings.MessagingUrl);
            DisplayProgressWebView(true);
            Reload(false);
            GetCounters();
            App.CounterStopWatch.Restart();
        }

        /// <summary>
        /// Called by triggering the icon when notifications is clicked
        /// </summary>
        public void ShowNotifications(object sender, EventArgs eventArgs)
        {
            // The notification URL is opened with the alert queue placeholder set to 0.
            this._url = string.Format("{0}{1}", App.CurrentUser.UrlCurrent, Settings.NotificationUrl.Replace("[alertQueueId]", "0"));
            DisplayProgressWebView(true);
            Reload(false);
            GetCounters();
            App.CounterStopWatch.Restart();
        }


        public void ShowDriverAllocation(object sender, EventArgs eventArgs)
        {
            this._url = string.Format("{0}{1}", App.CurrentUser.UrlCurrent, Settings.DriverAllocationUrl);
            DisplayProgressWebView(true);
            Reload(false);
            GetCounters();
            App.CounterStopWatch.Restart();
        }
        #endregion

        #region "Counters"             
        private async void GetCounters(bool includeMenu = false, bool includeLangpacks = false)
        {

            MobileUser user = SQLiteHelper.GetCurrentUserData();

            // The server call is made with the session id held before the refresh; the returned
            // counter carries the session id that is current now.
            var counter = await SessionService.RefreshCounter(App.CurrentUser.UserIdGuid, App.CurrentUser.SessionId ,"", includeMenu, includeLangpacks);

            if (counter != null)
            {
                var sessionid = App.CurrentUser.SessionId;
                // When the server has rotated the session, the new id is saved before the page
                // script is told. The script receives the user guid, the old id and
                // App.CurrentUser.SessionId.
                if (counter.SessionId != sessionid)
                {
                    SQLiteHelper.SQLUpdateSession(counter.SessionId);
                    var javascript = String.Format("AppSessionChanged('{0}', '{1}', '{2}')", App.CurrentUser.UserIdGuid, sessionid, App.CurrentUser.SessionId);
                    // The injected call is not awaited, so its result and any failure are not
                    // observed here.
                    _ = mp_webview.InjectJavascriptAsync(javascript);
                }

                SetIconColours(counter.UnreadMessageCount, counter.UnReadAlertQueueCount);
                // Langpacks and menu data are applied only on the 15 minute refresh, and then only
                // when the server marks them as updated.
                if (includeLangpacks)
                {
                    if (counter.LangPacksUpdated)
                    {
                        SQLiteHelper.SQLUpdateLangpacks(counter.LangPacks);
                        Util.LangPacks = SQLiteHelper.GetAllLangPackData(true);
                    }
                }

                if (includeMenu)
                {
                    if (counter.TopMenuUpdated)
                    {
                        SQLiteHelper.SQLUpdateMenu(counter.TopMenu);
                        SendUpdateMenu(); //handled in MenuSubViews/MasterDetailPageMain.xaml
                    }

                    if (counter.AppLogoBytesUpdated)
                    {
                        SQLiteHelper.SQLUpdateLogo(counter.AppLogoBytes);
                        SetHeaderLogo();
                    }
                }

                // The theme is checked on every refresh, not just the 15 minute one.
                if (App.CurrentUser.ThemeId != counter.ThemeId)
                {
                    SQLiteHelper.SQLUpdateTheme(counter.ThemeId);
                    SendUpdateTheme();
                }
            }
        }

        /// <summary>
        /// Called from the background script to update the menu top menu counts
        /// </summary>
        public void SendUpdateMenu()
        {
            MessagingCenter.Send(this, "UpdateMenu");
        }

        /// <summary>
        /// Called from the background script to update the current theme
        /// </summary>
        public void SendUpdateTheme()
        {
            MessagingCenter.Send(this, "UpdateTheme");
        }

        /// <summary>
        /// Shows the preferred counter icons (shows the red ticks for new icons)
        /// </summary>
        /// <param name="unreadMessageCount"></param>
        /// <param name="unReadAlertQueueCount"></param>
        public void SetIconColours(int unreadMessageCount, int unReadAlertQueueCount)
        {
            // The plain and active icons share a grid cell; exactly one of each pair is visible at
            // a time, and neither message icon for a user the constructor hides it from. Counts of
            // zero or less show the plain icon.
            if (unreadMessageCount > 0)
            {
                ico_msg.IsVisible = false;
                ico_msg_active.IsVisible = _showMessageIcon;
            }
            else
            {
                ico_msg_active.IsVisible = false;
                ico_msg.IsVisible = _showMessageIcon;
            }

            if (unReadAlertQueueCount > 0)
            {
                ico_alert.IsVisible = false;
                ico_alert_active.IsVisible = true;
            }
            else
            {
                ico_alert_active.IsVisible = false;
                ico_alert.IsVisible = true;
            }
        }        
        #endregion

        protected override void OnAppearing()
        {
            if (Device.RuntimePlatform.ToLower() == Device.iOS.ToLower())
            {
                Thickness safeInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                // Insets above 25 at the top or 10 at the left are taken to mean a device with a
                // notch or rounded corners; any other device gets the default padding.
                if (safeInsets.Top > 25.00 || safeInsets.Left > 10.00)
                {
                    App.iOSPadding = Util.GetIOSPadding(safeInsets);
                }
                else
                {
                    App.iOSPadding = App.iOSDefaultPadding;
                }

            }
            UpdatePadding();
            // Each subscription added here is removed in OnDisappearing, so repeated appear and
            // disappear cycles do not stack handlers.
            MessagingCenter.Subscribe<MasterDetailPage>(this, "UpdatePadding", (sender) =>
            {
                UpdatePadding();
            });

            //add event so this page can be told to check the session is in sync
            MessagingCenter.Subscribe<App>(this, "CheckWebViewSession", (sender) =>
            {
                CheckWebViewSession();
            });

            //update the url for the page 
            MessagingCenter.Subscribe<MasterDetailPageMain, string>(this, "UpdateUrl", (sender, url) =>
            {
                UpdateUrl(url);
            });

            //toggle the visibility of the loader
            MessagingCenter.Subscribe<MasterDetailPageMain, bool>(this, "ShowProgress", (sender, displayloader) =>
            {
                DisplayProgressWebView(displayloader);
            });
            // The session is checked every time the page appears, not only when App sends the
            // message.
            CheckWebViewSession();
            BackgroundTasks();
        }

        //When the form hides, ensure the messagecenter subscriptions stop listening to the called functions, to free up the memory
        protected override void OnDisappearing()
        {
            _timerGeneration++; // ends the counter timer until the page appears again
            MessagingCenter.Unsubscribe<MasterDetailPage>(this, "UpdatePadding");
            MessagingCenter.Unsubscribe<App>(this, "CheckWebViewSession");
            MessagingCenter.Unsubscribe<MasterDetailPageMain, string>(this, "UpdateUrl");
            MessagingCenter.Unsubscribe<MasterDetailPageMain, bool>(this, "ShowProgress");
        }

        /// <summary>
        /// Inject a hook into the website to check if the site refreshes to the login page it will check the APP DB key 
        /// so it knows to either log out or coninute at the login screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected async void OnContentLoaded(object sender, EventArgs e)
        {    
                        
            // The callbacks are removed before being added again, since this runs on every page
            // load and handlers would otherwise pile up.
            string retval = await mp_webview.InjectJavascriptAsync("AppSessionInvalidInitial()");
            mp_webview.RemoveLocalCallback("AppSessionInvalid");
            mp_webview.RemoveLocalCallback("WebsitePushHandle");
            mp_webview.AddLocalCallback("AppSessionInvalid", jsHandleCallback);
            mp_webview.AddLocalCallback("WebsitePushHandle", jsHandleWebsitePushCallback);

            // An empty, "null" or "undefined" reply means the page is still logged in, so the
            // retry flag is cleared and the web view is shown.
            if (string.IsNullOrEmpty(retval) || retval == "null" || retval == "undefined")
            {
                _reloadIsRetry = false;
                DisplayProgressWebView(false);
            }
            else
            {
                // Any other reply is passed back into the page script as a quoted string, and the
                // result arrives later through the AppSessionInvalid callback.
                await mp_webview.InjectJavascriptAsync("AppSessionInvalid('" + retval + "')");
            }
        }

        /// <summary>
        /// This is called within the above and handles the events for found as a result of the javascript we inject
        /// </summary>
        /// <param name="obj"></param>
        private void jsHandleCallback(string obj)
        {
            try
            {                
                JObject data = JObject.Parse(obj);
                if (data.ContainsKey("Action") && data["Action"].ToString() == "InvalidSession")
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        mp_webview.RemoveLocalCallback("AppSessionInvalid");
                        //if we have tried once to reload the session and still isnt valid reset the app and send the user back to login
                        if (_reloadIsRetry)
                        {
                            App.CounterStopWatch.Reset();
                            App.SessionStopWatch.Reset();
                            Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                        else
                        {
                            //refreshed our session
                            //so lets make sure our session has been refreshed then try again
                            await App.Refresh_DetailsAsync();
                            Reload(true);
                        }
                    });
                }
                else
                {
                    _reloadIsRetry = false;
                }
            }
            catch (Exception)
            {
                // A callback payload that is not valid JSON lands here; the page is reloaded only
                // if a session exists and the web view is not already on the expected URL.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _reloadIsRetry = false;
                    var url = GetURL();
                    if (App.CurrentUser.SessionId != null && mp_webview.Source != url)
                    {
                        
                        Reload();
                    }
                });
            }
        }

        private void jsHandleWebsitePushCallback(string obj)
        {
            try
            {
                JObject data = JObject.Parse(obj);
                if (data.ContainsKey("Action"))
                {
                    if (data["Action"].ToString() == "LocationRequest")
                    {
                        userLocationRequest();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string GetURL()
        {            
            // Placeholders in the stored URL are filled at load time, so a session change picked
            // up by GetCounters reaches the next Reload. For example, ".../x?s=[sessionId]"
            // becomes ".../x?s=" followed by the current session id.
            return _url.Replace("[sessionId]", App.CurrentUser.SessionId).Replace("[userguid]", App.CurrentUser.UserIdGuid);
        }

        /// <summary>
        /// Shows the spinner for the various loader conditions
        /// </summary>
        /// <param name="isVisible"></param>
        public void DisplayProgressWebView(bool isVisible)
        {
            mp_webview.IsVisible = !isVisible;
            mp_progress.IsVisible = isVisible;
            mp_progress.IsRunning = isVisible;
        }

        /// <summary>
        /// This is called by the Website when it needs the user location
        /// </summary>
        public async void userLocationRequest()
        {
            bool showDialog = false;
            ReturnObject ro = new ReturnObject();
            // The site always gets a LocationReturn reply, including on failure, with Success
            // false, a langpack message and an empty Object.
            ro.Action = "LocationReturn";            
            if (await Util.CheckLocationPermission())
            {
                var positionReturned = await Util.GetCurrentPosition();
                if (positionReturned != null)
                {
                    ro.Object = positionReturned;
                    ro.Success = true;
                }
                else
                {                    
                    ro.Success = false;
                    ro.Message = Util.GetLangPackEntry("app.location.nolocationfound"); 
                    ro.Object = "";
                }
            }
            else
            {
                showDialog = true;
                ro.Success = false;
                ro.Message = Util.GetLangPackEntry("app.location.permissionrequired");
                ro.Object = "";
            }

            var returnObj = Newtonsoft.Json.JsonConvert.SerializeObject(ro);
            AppPushHandler(returnObj);
            // The permission dialog is shown after the reply is queued, so the page script hears
            // about the failure without waiting for the user.
            Device.BeginInvokeOnMainThread(async () => {
                if (showDialog)
                {
                    await BelbeTro.Mobile.Util.OpenAlertDialogView(Util.GetLangPackEntry("app.location.permissionrequired"));
                }
            });
        }
        private void AppPushHandler(string data)
        {
            Device.BeginInvokeOnMainThread(async () => {
                // Backslashes are escaped before single quotes; in the other order, the backslash
                // added for a quote would itself be doubled. For example, a\'b becomes a\\\'b.
                var escaped = (data ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                var script = String.Format("AppPushHandler('{0}')", escaped);
                await mp_webview.InjectJavascriptAsync(script);
            });
        }

        #region "Download Files"
        /// <summary>
        /// Handles the form where download attachment is called and passed through a particular URL format, any other url requests are navigated to
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNavigatingStarted(object sender, DecisionHandlerDelegate e)
        {
            // The point attachment marker is tested first because its URL also contains
            // "DownloadAttachment" and would otherwise take the plain branch.
            if (e.Uri.Contains("PointAttachmentDownloadAttachment"))
            {
                try
                {
                    var uri = e.Uri.ToString();
                    SaveAttachment(uri, true);
                }
                catch (Exception)
                {
                }
                // The navigation is always cancelled, so the web view stays on its current page
                // whether or not the save succeeds.
                e.Cancel = true;
            }
            else if (e.Uri.Contains("DownloadAttachment"))
            {
                try
                {
                    var uri = e.Uri.ToString();
                    SaveAttachment(uri, false);
                }
                catch (Exception)
                {
                }
                e.Cancel = true;
            }
        }

        private async void SaveAttachment(string url, bool isPointAttachment)
        {
            int aid = 0;
            // The attachment id is the last path segment; if it is not a number, aid stays 0 and 0
            // is sent to the server.
            int.TryParse(url.Split('/').Last(), out aid);
            try
            {
                if (await Util.CheckStoragePermission())
                {
                    var attachmentEntity = await SessionService.GetAttachment(aid, App.CurrentUser.UserIdGuid, App.CurrentUser.SessionId, isPointAttachment);

                    if (attachmentEntity != null)
                    {
                        IFileHelperService fileHelperService = DependencyService.Get<IFileHelperService>();
                        // GetFileName drops any directory part of the server's file name, so the
                        // file is saved inside the helper's folder.
                        var fileName = Path.GetFileName(String.Format("{0}.{1}", attachmentEntity.FileName, attachmentEntity.FileExtension));
                        try
                        {
                            fileHelperService.SaveFile(fileName, attachmentEntity.AttachmentBytes);
                            var path = Path.Combine(fileHelperService.GetFolderPath(), fileName);
                            // A failure to open the file after it has been saved gets its own
                            // message, different from a save failure.
                            try
                            {
                                fileHelperService.OpenFile(path, attachmentEntity.MimeType);
                                
                            }
                            catch
                            {
                                await Util.OpenAlertDialogView(Util.GetLangPackEntry("app.attachmentdownload.unabletoopenfile"));
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingService.LogException(ex);
                            await Util.OpenAlertDialogView(Util.GetLangPackEntry("app.attachmentdownload.unabletosavefile"));
                        }
                    }
                    else
                    {
                        await Util.OpenAlertDialogView(Util.GetLangPackEntry("app.attachmentdownload.faileddownloadfromserver"));
                    }
                }
                else
                {
                    await Util.OpenAlertDialogView(Util.GetLangPackEntry("app.attachmentdownload.storagepermissionsrequired"));
                }
            }
            catch (Exception e)
            {
                LoggingService.LogException(e);
                await Util.OpenAlertDialogView(Util.GetLangPackEntry("error.generic"));
            }

            // The page is always told the download finished, with Success true and the id as a
            // string, even after an error dialog, so the site can clear its waiting state.
            var returnObj = Newtonsoft.Json.JsonConvert.SerializeObject(new ReturnObject() { Action= "DownloadAttachmentReturn", Object=new { aid = aid.ToString() }, Success=true });
            AppPushHandler(returnObj);
        }
        #endregion
    }
}
