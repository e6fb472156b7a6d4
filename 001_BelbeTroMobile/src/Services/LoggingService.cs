using System;
using System.Net.Http;
using System.Threading.Tasks;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Code.Entities;

namespace BelbeTro.Mobile.Services
{
    public class LoggingService
    {
        /// <summary>
        /// Sends the exception to the server's log. It does not go through CallWebApi, whose own
        /// failures are logged here; a failure to send is dropped.
        /// </summary>
        public static async Task LogException(Exception exception)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var url = string.Format("{0}{1}", Settings.BaseUrl, WebApiUrls.GetUrl(ApiEnum.LogException));
                    await client.PostAsync(url, GzipCompression.Compress(exception));
                }
            }
            catch
            {
            }
        }
    }
}
