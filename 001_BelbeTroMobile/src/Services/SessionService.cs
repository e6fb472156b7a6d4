/*
 * Wraps the session endpoints. Each method builds a query string from its arguments, sends it
 * through the shared ServiceBase calls and turns the Result into a typed value, or into false or
 * null when the call reports an error. The language-pack call also writes the received packs into
 * the local database and returns them as reloaded from there.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Code.Entities;
using BelbeTro.Mobile.Database;
using BelbeTro.MobileClient.Entities;
using Xamarin.Forms;
using static BelbeTro.Mobile.Settings;

namespace BelbeTro.Mobile.Services
{
    public class SessionService : ServiceBase
    {
        /// <summary>
        /// Validity comes purely from the Error flag. Passing ignoresessionexp true makes a
        /// rejected session return false instead of triggering the refresh and retry.
        /// </summary>
        public async static Task<bool> IsSessionValid(string userGuid, string sessionId)
        {
            var valid = false;

            using (var client = new HttpClient())
            {
                var urlparams = string.Format("?userGuid={0}&sessionId={1}", userGuid, sessionId);
                var result = await CallWebApi(ApiEnum.IsSessionValid, urlparams, null, false, true);
                if (!result.Error)
                {
                    valid = true;
                }
                return valid;
            }
        }

        public async static Task<CounterEntity> RefreshCounter(string userGuid, string sessionId, string ImpersonateGuid, bool includeMenu, bool includeLangpacks)
        {
            CounterEntity counter = null;

            using (var client = new HttpClient())
            {
                // For example, userGuid a, sessionId s, a null impersonateGuid, includeMenu true
                // and includeLangpacks false give
                // ?userGuid=a&sessionId=s&impersonateGuid=&includeMenu=True&includeLangpacks=False,
                // since null formats as empty and bool as True or False.
                var urlparams = string.Format("?userGuid={0}&sessionId={1}&impersonateGuid={2}&includeMenu={3}&includeLangpacks={4}",
                                                userGuid,
                                                sessionId,
                                                ImpersonateGuid,
                                                includeMenu,
                                                includeLangpacks);

                var result = await CallWebApi(ApiEnum.RefreshCounter, urlparams);
                if (!result.Error)
                {
                    counter = GetCounterEntity(result.Message);
                }
                return counter;
            }
        }

        public async static void FirebaseTokenUpdate(string userGuid, string token)
        {
            using (var client = new HttpClient())
            {
                var urlparams = string.Format("?userGuid={0}&token={1}", userGuid, token);
                var result = await CallWebApi(ApiEnum.FirebaseTokenUpdate, urlparams);
                // App.FirebaseToken changes only after the server accepts the token, so a failed
                // call leaves the previous value in place.
                if (!result.Error)
                {
                    App.FirebaseToken = token;
                }
            }
        }

        /// <summary>
        /// The reply is a JSON object mapping keys to text. It replaces the stored packs, and the
        /// returned list is read back from the table, so it matches what GetAllLangPackData serves
        /// afterwards. Null on error sends GetAllLangPackData to its settings fallback.
        /// </summary>
        public async static Task<System.Collections.Generic.List<SQLLangPackData>> LoginLangPacks(int LanguageOptionId)
        {
            var urlparams = string.Format("?languageOptionId={0}", LanguageOptionId);
            var result = await CallWebApi(ApiEnum.LoginLangPacks, urlparams);
            if (!result.Error)
            {
                SQLiteHelper.SQLUpdateLangpacks(JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(result.Message));
                return SQLiteHelper.GetAllLangPackData(true);
            }
            return null;
        }

        public async static Task<AttachmentEntity> GetAttachment(int attachmentId, string userGuid, string sessionId, bool isPointAttachment)
        {
            using (var client = new HttpClient())
            {
                var urlparams = string.Format("?Id={0}&userGuid={1}&sessionId={2}", attachmentId, userGuid, sessionId);
                // Both routes take the same query shape, and isPointAttachment only picks which
                // route is called.
                var call = ApiEnum.DownloadAttachment;
                if (isPointAttachment)
                    call = ApiEnum.DownloadPointAttachment;
                // Downloads go through GET, so maintenance and session-retry handling don't apply.
                var result = await GetCallWebApi(call, urlparams);
                if (!result.Error)
                {
                    return GetAttachmentResponse(result.Message);
                }
                return null;
            }
        }

        static CounterEntity GetCounterEntity(string response)
        {
            return JsonConvert.DeserializeObject<CounterEntity>(response);
        }

        /// <summary>
        /// Reads the four fields by name. The JToken cast turns a base64 AttachmentBytes string
        /// into bytes, and any parse failure returns null, the same as a failed call.
        /// </summary>
        private static AttachmentEntity GetAttachmentResponse(string response)
        {
            try
            {
                var result = JsonConvert.DeserializeObject(response);
                JToken jResults = JObject.Parse(result.ToString());

                return new AttachmentEntity
                {
                    AttachmentBytes = (byte[])jResults.SelectToken("AttachmentBytes"),
                    FileName = (string)jResults.SelectToken("FileName"),
                    FileExtension = (string)jResults.SelectToken("FileExtension"),
                    MimeType = (string)jResults.SelectToken("MimeType"),
                };
            }
            catch(Exception x)
            {
                return null;
            }
        }
    }
}
