/*
 * Plays the website's side of the web view bridge. The tests send requests through local callbacks
 * or followed links, fake the device's position and permissions, and parse the JSON the app pushes
 * back through AppPushHandler. They check that each request gets a success or failure reply, and
 * that a failure also shows the matching dialog.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;

namespace BelbeTro.Mobile.Tests
{
    /// <summary>What the site asks of the app through the web view.</summary>
    public class SiteTests : AppTest
    {
        /// <summary>
        /// Strips the call wrapper from a pushed script and parses the JSON argument; for example
        /// "AppPushHandler('{\"Action\":\"X\"}')" becomes the object with Action X. TrimEnd removes
        /// every trailing ) and ' character.
        /// </summary>
        static JObject Pushed(string script) => JObject.Parse(script.Substring("AppPushHandler('".Length).TrimEnd(')', '\''));

        [Fact]
        public void LocationRequestGetsPositionOrMessage()
        {
            var page = SignIn();
            var web = WebView(page);
            var pushes = Scripts(page);
            // Counts the pushes before sending, so the wait ends on the reply to this request and
            // not on an earlier one.
            JObject Request()
            {
                var count = pushes.Count;
                Host.Invoke(() => web.CallLocalCallback("WebsitePushHandle", "{\"Action\":\"LocationRequest\"}"));
                WaitFor(() => pushes.Count > count, "the location return");
                return Pushed(pushes.Last());
            }

            CrossGeolocator.Current.SetPosition(new Position { Latitude = 51.5, Longitude = -0.12, Accuracy = 8 });
            var found = Request();
            Assert.Equal("LocationReturn", (string)found["Action"]);
            Assert.True((bool)found["Success"]);
            Assert.Equal(51.5, (double)found["Object"]["Latitude"]);

            // A null position stands for no location found, which must give a failure reply with a
            // message.
            CrossGeolocator.Current.SetPosition(null);
            var none = Request();
            Assert.False((bool)none["Success"]);
            Assert.Equal("Your location could not be found.", (string)none["Message"]);

            // With permission denied, the message appears both in the pushed reply and in a
            // dialog, which must be closed before the test ends.
            CrossPermissions.Current.SetStatus<LocationWhenInUsePermission>(PermissionStatus.Denied);
            var refused = Request();
            Assert.False((bool)refused["Success"]);
            Assert.Equal("The app needs permission to use your location.", (string)refused["Message"]);
            Assert.Equal("The app needs permission to use your location.", DialogText());
            CloseDialog();
        }

        [Fact]
        public void AttachmentLinksAreCancelledFetchedSavedAndReported()
        {
            var page = SignIn();
            var web = WebView(page);
            var scripts = Scripts(page);
            // Follows a job link, closes the expected dialog if one is given, and waits for the
            // download reply. It checks that the page was not reloaded and clears the scripts, so
            // the next call only sees its own reply.
            string Follow(string link, string dialog = null)
            {
                Host.Invoke(() => web.FollowLink("https://demo.belbetro.test/app/jobs/" + link));
                if (dialog != null)
                {
                    Assert.Equal(dialog, DialogText());
                    CloseDialog();
                }
                WaitFor(() => scripts.Any(script => script.StartsWith("AppPushHandler(")), "the download return");
                var aid = (string)Pushed(scripts.Last())["Object"]["aid"];
                Assert.Equal("DownloadAttachmentReturn", (string)Pushed(scripts.Last())["Action"]);
                Assert.DoesNotContain("AppSessionInvalidInitial()", scripts);
                scripts.Clear();
                return aid;
            }

            Assert.Equal("7", Follow("DownloadAttachment/7"));
            // The file saved on disk must hold the server's attachment content exactly.
            Assert.Equal("Delivery note 7: 12 pallets, signed.\n", File.ReadAllText(Path.Combine(DataDir, "files", "delivery-note-7.txt")));
            Assert.Equal("3", Follow("PointAttachmentDownloadAttachment/3"));
            Assert.Equal("Point 3: gate code 4821.\n", File.ReadAllText(Path.Combine(DataDir, "files", "point-3.txt")));

            // A failed download still replies with the attachment id, after showing the failure
            // dialog.
            Assert.Equal("99", Follow("DownloadAttachment/99", "The file could not be downloaded."));
            CrossPermissions.Current.SetStatus<StoragePermission>(PermissionStatus.Denied);
            // With storage permission denied, the app still reports the id but shows the
            // permission dialog instead of saving.
            Assert.Equal("7", Follow("DownloadAttachment/7", "The app needs permission to save files."));
        }
    }
}
