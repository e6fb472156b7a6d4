/*
 * Maps each kind of server call to its relative route. ServiceBase joins that route to the base
 * URL and the caller's query string.
 */
namespace BelbeTro.Mobile.Code.Entities
{
    public enum ApiEnum
    {
        /// <summary>
        /// Values are set explicitly from 1, so no call maps to 0, the default of an unset ApiEnum,
        /// which falls to the empty route.
        /// </summary>
        Login = 1,
        Logout = 2,
        IsSessionValid = 3,
        LogException = 4,
        FirebaseTokenUpdate = 5,
        RefreshCounter = 6,
        ForgotPassword = 7,
        LoginLangPacks = 8,
        DownloadAttachment = 9,
        DownloadPointAttachment = 10
    }

    public class WebApiUrls
    {

        public static string GetUrl(ApiEnum call)
        {
            switch (call)
            {
                case ApiEnum.Login:
                    return "api/Account/Login";
                case ApiEnum.ForgotPassword:
                    return "api/Account/ForgotPassword";
                case ApiEnum.Logout:
                    return "api/Account/Logout";
                case ApiEnum.IsSessionValid:
                    return "api/Account/IsSessionValid";
                case ApiEnum.LogException:
                    return "api/Account/LogException";
                case ApiEnum.FirebaseTokenUpdate:
                    return "api/Account/FirebaseTokenUpdate";
                case ApiEnum.RefreshCounter:
                    return "api/Account/RefreshCounter";
                case ApiEnum.LoginLangPacks:
                    return "api/Account/LoginLangPacks";
                case ApiEnum.DownloadAttachment:
                    // Both attachment routes end in a slash, and the caller's query string is
                    // appended right after it. The account routes have no trailing slash.
                    return "api/Attachment/DownloadAttachment/";
                case ApiEnum.DownloadPointAttachment:
                    return "api/Attachment/DownloadPointAttachment/";
                // Any value without a case yields an empty route, leaving just the base URL plus
                // parameters.
                default:
                    return "";
            }

        }

    }
}
