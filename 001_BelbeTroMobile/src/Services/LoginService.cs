using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Code.Entities;
using BelbeTro.Mobile.Database;
using BelbeTro.Mobile.Models;
using BelbeTro.MobileClient.Entities;

namespace BelbeTro.Mobile.Services
{
    public class LoginService : ServiceBase
    {
        /// <summary>
        /// Signs in and stores the answer: user, session, menu, logo and language pack. The cached
        /// user and language pack are read again, so App.CurrentUser has the new session.
        /// </summary>
        public async static Task<Result> Login(string username, string password, int logoutType)
        {
            var content = GzipCompression.Compress(new UserAccounts { Username = username, Password = password });
            var result = await CallWebApi(ApiEnum.Login, string.Format("?logoutType={0}", logoutType), content, false, true);
            if (!result.Error)
            {
                SQLiteHelper.SQLStoreUserSessionEntity(JsonConvert.DeserializeObject<UserSessionEntity>(result.Message), password);
                SQLiteHelper.GetUser(true);
                SQLiteHelper.GetAllLangPackData(true);
            }
            return result;
        }

        public async static Task Logout(string userGuid, int logoutType)
        {
            var urlparams = string.Format("?userGuid={0}&logoutType={1}", userGuid, logoutType);
            await CallWebApi(ApiEnum.Logout, urlparams, null, false, true);
            SQLiteHelper.ClearAllTables();
        }

        /// <summary>
        /// The result's Message is the language pack code of the server's answer.
        /// </summary>
        public async static Task<Result> ForgotPassword(string username)
        {
            var result = await CallWebApi(ApiEnum.ForgotPassword, string.Format("?username={0}", System.Uri.EscapeDataString(username ?? "")), null, false, true);
            if (!result.Error)
            {
                result.Message = (string)JObject.Parse(result.Message)["message"];
            }
            return result;
        }
    }
}
