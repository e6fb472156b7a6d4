/*
 * Sends every call to the server. The route from WebApiUrls is joined to the base URL and the
 * caller's query string, the reply body is read as gzip or else as plain text, and the outcome
 * goes into a Result. POST calls also handle a maintenance notice by showing a dialog and
 * repeating the call, and they handle an invalid-session error by refreshing app details and
 * retrying once with the new session id. Any exception is logged, shown as a generic error and
 * returned as an error Result, so callers only check Error and Message.
 */
using System;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using BelbeTro.Mobile.Code.Entities;
using BelbeTro.Mobile.Code;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BelbeTro.Mobile.Database;
using BelbeTro.MobileClient.Entities;

namespace BelbeTro.Mobile.Services
{
    public class ServiceBase
    {
        /// <summary>
        /// isretry limits the session retry to one attempt, and ignoresessionexp skips it entirely,
        /// as IsSessionValid requests.
        /// </summary>
        internal async static Task<Result> CallWebApi(ApiEnum method, string urlparams, HttpContent content = null, bool isretry = false, bool ignoresessionexp = false)
        {
            var url = "";

            string response = "";
            Result result = new Result();

            try
            {
                using (var client = new HttpClient())
                {
                    // No separator is added, so api/Account/Logout with ?userGuid=a becomes the
                    // base URL followed directly by api/Account/Logout?userGuid=a.
                    url = string.Format("{0}{1}{2}", Settings.BaseUrl, WebApiUrls.GetUrl(method), urlparams);

                    var httpResponse = await client.PostAsync(url, content);

                    var dataset = false;
                    try
                    {
                        // Decompression is tried first. A body that isn't gzip throws, dataset
                        // stays false, and the body is read as a string below.
                        response = GzipDecompression.Decompress(httpResponse.Content.ReadAsStreamAsync());
                        dataset = true;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (!dataset)
                    {
                        response = await httpResponse.Content.ReadAsStringAsync();
                    }

                    // Error starts from the HTTP status and is also set to true on the failure
                    // branch.
                    result.Error = !httpResponse.IsSuccessStatusCode;

                    App.StartStopWatches();
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        result.Message = response;
                        // Every non-empty successful body is tried as a MaintenanceMode. If
                        // IsMaintenanceMode is set, the notice is shown and the call repeats
                        // recursively until the server stops reporting maintenance.
                        var maintenancemode = string.IsNullOrEmpty(response) ? null : MaintenanceModeResult(response);
                        if (maintenancemode != null && maintenancemode.IsMaintenanceMode)
                        {
                            App.SleepStopWatches();
                            await Util.OpenAlertDialogView(Util.GetLangPackEntry(maintenancemode.LangPack, maintenancemode.Message), "retry");
                            result = await CallWebApi(method, urlparams, content, isretry, false);
                        }
                    }
                    else
                    {
                        // Failure bodies are expected to be JSON with a message field. One that
                        // isn't throws and lands in the outer catch.
                        var error = JObject.Parse(response);

                        result.Error = true;
                        result.Message = (string)error["message"];
                        if (!ignoresessionexp)
                        {
                            // Both spellings of the session error are accepted, compared in lower
                            // case.
                            if (result.Message.ToLower() == "sessioninvalid" ||
                                result.Message.ToLower() == "invalidsession")
                            {
                                // After the refresh, the sessionId value in urlparams is swapped
                                // for the current user's: ?userGuid=a&sessionId=old becomes
                                // ?userGuid=a&sessionId=new, with the match stopping at the next
                                // ampersand. The retry passes isretry true, so a second failure is
                                // returned as it is.
                                await App.Refresh_DetailsAsync();
                                // The retry carries the session id that the refresh left.
                                if (!isretry)
                                    result = await CallWebApi(method, Regex.Replace(urlparams, "sessionId=[^&]*", "sessionId=" + App.CurrentUser?.SessionId), content, true);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception above, such as a network error or an unparseable error body, ends
                // here. Error is set and Message keeps whatever was assigned before the throw.
                LoggingService.LogException(e);
                result.Error = true;
                await Util.DisplayGenericErrorMessage();
            }

            return result;
        }

        /// <summary>
        /// GET counterpart of CallWebApi, with the same URL building and body reading but no
        /// maintenance or session-retry handling.
        /// </summary>
        internal async static Task<Result> GetCallWebApi(ApiEnum method, string urlparams)
        {
            var url = "";

            string response = "";
            Result result = new Result();

            try
            {
                using (var client = new HttpClient())
                {
                    url = string.Format("{0}{1}{2}", Settings.BaseUrl, WebApiUrls.GetUrl(method), urlparams);

                    var httpResponse = await client.GetAsync(url);

                    var dataset = false;
                    try
                    {
                        response = GzipDecompression.Decompress(httpResponse.Content.ReadAsStreamAsync());
                        dataset = true;
                    }
                    catch (Exception ex)
                    {

                    }
                    if (!dataset)
                    {
                        response = await httpResponse.Content.ReadAsStringAsync();
                    }

                    result.Error = !httpResponse.IsSuccessStatusCode;

                    App.StartStopWatches();
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        result.Message = response;
                    }
                    else
                    {
                        var error = JObject.Parse(response);

                        result.Error = true;
                        result.Message = (string)error["message"];
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.LogException(ex);
                result.Error = true;
                await Util.DisplayGenericErrorMessage();
            }

            return result;
        }

        /// <summary>
        /// Returns null when the body can't be deserialized, so CallWebApi treats it as no
        /// maintenance notice.
        /// </summary>
        static MaintenanceMode MaintenanceModeResult(string response)
        {
            try
            {
                return JsonConvert.DeserializeObject<MaintenanceMode>(response);
            }
            catch
            {
                return null;
            }
        }
    }
}
