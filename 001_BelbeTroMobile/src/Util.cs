/*
 * Shared helpers for dialogs, localised text, location and permission checks. GetLangPackEntry
 * fetches the language packs through SQLiteHelper on each call and falls back to a default or to
 * the code itself; the dialog helpers use it for message and button text. OpenAlertDialogView
 * pushes a popup and waits for it to close. CheckConnectivity loops through that dialog until the
 * device is online, pausing and restarting the app stop watches around it. The location and
 * permission helpers wrap the Geolocator and Permissions plugins, swallow exceptions and report
 * failure as null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Services;
using BelbeTro.Mobile.Views;
using Xamarin.Forms;

namespace BelbeTro.Mobile
{/// <summary>
 /// Class Util.
 /// </summary>
    public class Util
    {
        /// <summary>
        /// The lock
        /// </summary>
        private static bool _lock;
        /// <summary>
        /// Gets or sets the lang packs.
        /// </summary>
        /// <value>The lang packs.</value>
        public static List<SQLLangPackData> LangPacks
        {
            // Nothing is cached: every get calls SQLiteHelper.GetAllLangPackData(false) again, so
            // GetLangPackEntry makes two calls per lookup. The setter ignores its value.
            get => SQLiteHelper.GetAllLangPackData(false);
            set
            {
            }
        }

        /// <summary>
        /// Checks the connectivity.
        /// </summary>
        public static async void CheckConnectivity()
        {
            // _lock stops overlapping calls from stacking dialogs; a call made while a dialog is
            // open returns at once.
            if (!_lock)
            {
                _lock = true;
                if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    App.SleepStopWatches();
                    await Util.OpenAlertDialogView(Util.GetLangPackEntry("app.connectivity.error"), "retry");
                    // The lock is released before the recursive call; otherwise the recheck would
                    // return at once and StartStopWatches would never run. The loop ends only when
                    // the device reports that it is connected.
                    _lock = false;
                    CheckConnectivity();
                }
                else
                {
                    _lock = false;
                    // This branch is also reached on a first call when the device is already
                    // online, so StartStopWatches runs even if nothing was paused.
                    App.StartStopWatches();
                }
            }
        }

        /// <summary>
        /// Opens the alert dialog view.
        /// </summary>
        /// <param name="messageText">The message text.</param>
        /// <param name="buttonType">Type of the button.</param>
        /// <returns>System.String.</returns>
        public static async Task<string> OpenAlertDialogView(string messageText, string buttonType = "ok")
        {
            var closeButtonText = "OK";
            var returnValue = "";
            try
            {
                // Any type other than "retry" (compared case-insensitively) gets the OK text. A
                // null buttonType throws, is caught, and the method returns "" without showing a
                // dialog.
                switch (buttonType.ToLower())
                {
                    case "retry":
                        closeButtonText = Util.GetLangPackEntry("app.dialog.button.retry");
                        break;
                    case "ok":
                    default:
                        closeButtonText = Util.GetLangPackEntry("app.dialog.button.ok");
                        break;
                }
                var content = new AlertDialogView(messageText, closeButtonText);
                var popup = new AlertDialogBase<string>(content);
                content.CloseButtonEventHandler += (object sender, EventArgs obj) =>
                {
                    // Completing the task with null releases the await below, so a normal close
                    // returns null, not "".
                    popup.PageClosedTaskCompletionSource.SetResult(null);
                };
                // Push, then wait for the button, then pop: the popup stays on the stack until
                // PageClosedTask completes.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                var result = await popup.PageClosedTask;
                returnValue = result;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
            catch (Exception)
            {
            }
            // Only an exception leaves the initial "", because a normal close sets returnValue to
            // null.
            return returnValue;
        }

        public static string GetLangPackEntry(string code, string defaultText = "")
        {
            try
            {
                // Matching is by exact Code; when several entries share a code, the first
                // Description wins.
                var localValue = LangPacks.Count > 0 ? LangPacks.Where(n => n.Code == code).Select(n => n.Description).FirstOrDefault() : "";
                if (string.IsNullOrEmpty(localValue) && !string.IsNullOrEmpty(defaultText))
                {
                    localValue = defaultText;
                }
                // The fallback order is description, then defaultText, then the code. With no
                // entry for "error.generic" and no default, the caller gets "error.generic"
                // itself.
                return string.IsNullOrEmpty(localValue) ? code : localValue;
            }
            catch (Exception ex)
            {
                LoggingService.LogException(ex);
                // On failure the exception is logged and the same default-or-code fallback
                // applies.
                return string.IsNullOrEmpty(defaultText) ? code : defaultText;
            }
        }

        public static async Task<bool> DisplayGenericErrorMessage()
        {
            await Util.OpenAlertDialogView(Util.GetLangPackEntry("error.generic"), "ok");
            // Always returns true once the dialog has closed or failed.
            return true;
        }

        public static Thickness GetIOSPadding(Thickness safeArea)
        {
            // Left, top and right each take the safe-area inset when it is positive, otherwise
            // App.iOSDefaultPadding; bottom always uses the default. For example, a safe area of
            // (0,44,0,34) with a default of (10,20,10,0) gives (10,44,10,0).
            var left = App.iOSDefaultPadding.Left;
            if (safeArea.Left > 0)
            {
                left = safeArea.Left;
            }
            var top = App.iOSDefaultPadding.Top;
            if (safeArea.Top > 0)
            {
                top = safeArea.Top;
            }
            var right = App.iOSDefaultPadding.Right;
            if (safeArea.Right > 0)
            {
                right = safeArea.Right;
            }
            return new Thickness(left, top, right, App.iOSDefaultPadding.Bottom);
        }
        /// <summary>
        /// Gets the color of the status bar text for the current user's theme, 0 with no user.
        /// </summary>
        public static System.Drawing.Color GetStatusBarTextColor()
        {
            return GetStatusBarTextColor(App.CurrentUser?.ThemeId ?? 0);
        }

        /// <summary>
        /// Gets the color of the status bar text.
        /// </summary>
        /// <param name="themeId">The theme identifier.</param>
        /// <returns>System.Drawing.Color.</returns>
        public static System.Drawing.Color GetStatusBarTextColor(int themeId)
        {
            // Themes 0 to 3 get white text. Themes 4 to 11, and every other value including
            // negatives, fall to black.
            switch (themeId)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return System.Drawing.Color.White;
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                default:
                    return System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Determines whether [is location available].
        /// </summary>
        /// <returns><c>true</c> if [is location available]; otherwise, <c>false</c>.</returns>
        public static bool IsLocationAvailable()
        {
            if (!Plugin.Geolocator.CrossGeolocator.IsSupported)
                return false;

            return Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationAvailable;
        }

        /// <summary>
        /// Gets the current position.
        /// </summary>
        /// <returns>Task&lt;Position&gt;.</returns>
        public static async Task<Plugin.Geolocator.Abstractions.Position> GetCurrentPosition()
        {
            Plugin.Geolocator.Abstractions.Position position = null;
            try
            {
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;

                // Returns null without asking for a fix when geolocation is unavailable or
                // switched off.
                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //Not available or enabled
                    return null;
                }
                // A cached last-known fix is preferred, so the result may be stale. A fresh fix is
                // requested only when there is none, waiting up to 20 seconds.
                position = await locator.GetLastKnownLocationAsync();
                if (position != null)
                {
                    //got a cahched position, so let's use it.
                    return position;
                }
                position = await locator.GetPositionAsync(timeout: TimeSpan.FromSeconds(20), null, true);
            }
            catch (Exception ex)
            {
            }
            // The result is also null when the fresh request throws, because the catch swallows
            // the error.
            return position;
        }
        public static async Task<bool> CheckLocationPermission()
        {
            var hasPermission = false;
            try
            {
                // Checks first and prompts only when permission is not already granted. Only
                // Granted yields true; Unknown, denial and any exception all leave false.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<LocationWhenInUsePermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    hasPermission = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    hasPermission = false;
                }
            }
            catch (Exception ex)
            {
                hasPermission = false;
            }
            return hasPermission;
        }
        public static async Task<bool> CheckStoragePermission()
        {
            var hasPermission = false;
            try
            {
                // Uses the same check-then-request flow as the location check, for storage.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    hasPermission = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    hasPermission = false;
                }
            }
            catch (Exception ex)
            {
                hasPermission = false;
            }
            return hasPermission;
        }
    }
}
