// Stand-in for the app's web API, which can't be had here: the routes of the app's WebApiUrls on
// ASP.NET Core's own web server. Its data (users, menus, language packs, attachments, the
// maintenance switch) is data.json in the data folder, read at each request, and the logo is
// logo.png beside it. Sessions, password reset requests, push tokens and the exception log live in
// memory, so a restart ends them. Every answer is gzip-compressed JSON; an error is a 4xx with
// {"message": "<language pack code>"}.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BelbeTro.MobileClient.Entities;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelbeTro.Stubs.Server
{
    public class ApiServer
    {
        record Session(string UserGuid, DateTime Started);

        readonly string _dataDir;
        readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();

        public ConcurrentQueue<string> ExceptionLog { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> PasswordResets { get; } = new ConcurrentQueue<string>();
        public ConcurrentDictionary<string, string> FirebaseTokens { get; } = new ConcurrentDictionary<string, string>();
        public WebApplication App { get; }

        public ApiServer(string[] args, string dataDir)
        {
            _dataDir = dataDir;
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            App = builder.Build();

            Post("api/Account/Login", Login);
            Post("api/Account/Logout", (request, data) =>
            {
                foreach (var session in _sessions.Where(s => s.Value.UserGuid == request.Query["userGuid"]))
                    _sessions.TryRemove(session.Key, out _);
                return Task.FromResult(Ok("OK"));
            });
            Post("api/Account/ForgotPassword", (request, data) =>
            {
                string username = request.Query["username"];
                if (FindUser(data, u => string.Equals(u.User.UserName, username, StringComparison.OrdinalIgnoreCase)) == null)
                    return Task.FromResult(Error(404, "app.forgotpassword.unknownuser"));
                PasswordResets.Enqueue(username);
                return Task.FromResult(Ok("app.forgotpassword.sent"));
            });
            Post("api/Account/LogException", async (request, data) =>
            {
                var exception = await ReadGzipBody(request);
                ExceptionLog.Enqueue(exception);
                Console.WriteLine("LogException: " + exception);
                return Ok("OK");
            });
            Post("api/Account/IsSessionValid", (request, data) =>
                Task.FromResult(LiveSession(request) == null ? Error(401, "SessionInvalid") : Ok("OK")));
            Post("api/Account/RefreshCounter", RefreshCounter);
            Post("api/Account/FirebaseTokenUpdate", (request, data) =>
            {
                FirebaseTokens[request.Query["userGuid"]] = request.Query["token"];
                return Task.FromResult(Ok("OK"));
            });
            Post("api/Account/LoginLangPacks", (request, data) =>
                Task.FromResult(data.LangPacks.TryGetValue(QueryInt(request, "languageOptionId"), out var pack) ? (200, (object)pack) : Error(404, "app.langpack.notfound")));
            Map("GET", "api/Attachment/DownloadAttachment", (request, data) => Task.FromResult(Attachment(request, data.Attachments)));
            Map("GET", "api/Attachment/DownloadPointAttachment", (request, data) => Task.FromResult(Attachment(request, data.PointAttachments)));
        }

        void Post(string route, Func<HttpRequest, ServerData, Task<(int, object)>> handler) => Map("POST", route, handler);

        /// <summary>
        /// Reads the data afresh and answers with the handler's status and body, or with the
        /// maintenance notice while the switch is on.
        /// </summary>
        void Map(string method, string route, Func<HttpRequest, ServerData, Task<(int, object)>> handler)
        {
            App.MapMethods(route, new[] { method }, async (HttpContext context) =>
            {
                var data = ServerData.Load(Path.Combine(_dataDir, "data.json"));
                var (status, body) = data.Maintenance.IsMaintenanceMode ? (200, data.Maintenance) : await handler(context.Request, data);
                var compressed = new MemoryStream();
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                    gzip.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.Headers.ContentEncoding = "gzip";
                await context.Response.Body.WriteAsync(compressed.ToArray());
            });
        }

        async Task<(int, object)> Login(HttpRequest request, ServerData data)
        {
            var account = JObject.Parse(await ReadGzipBody(request));
            var user = FindUser(data, u => string.Equals(u.User.UserName, (string)account["Username"], StringComparison.OrdinalIgnoreCase)
                                           && u.Password == (string)account["Password"]);
            if (user == null)
                return Error(401, "app.login.invalid");
            var sessionId = NewSession(user.User.UserGuid.ToString());
            return (200, new UserSessionEntity
            {
                CurrentUser = user.User,
                UserSession = new UserSessionEntity.UserSessionToken { UserIdGuid = user.User.UserGuid.ToString(), SessionId = sessionId },
                TopMenu = user.Menu,
                AppLogoBytes = Logo(),
                LangPacks = data.LangPacks[user.User.UserLanguageOptionId]
            });
        }

        Task<(int, object)> RefreshCounter(HttpRequest request, ServerData data)
        {
            var session = LiveSession(request);
            if (session == null)
                return Task.FromResult(Error(401, "SessionInvalid"));
            var user = FindUser(data, u => u.User.UserGuid.ToString() == session.UserGuid);
            string sessionId = request.Query["sessionId"];
            if (DateTime.UtcNow - session.Started > TimeSpan.FromSeconds(data.SessionRenewSeconds))
            {
                _sessions.TryRemove(sessionId, out _);
                sessionId = NewSession(session.UserGuid);
            }
            var includeMenu = bool.TryParse(request.Query["includeMenu"], out var menu) && menu;
            var includeLangpacks = bool.TryParse(request.Query["includeLangpacks"], out var langpacks) && langpacks;
            return Task.FromResult<(int, object)>((200, new CounterEntity
            {
                ThemeId = user.User.DistributorThemeId,
                SessionId = sessionId,
                UnreadMessageCount = user.UnreadMessageCount,
                UnReadAlertQueueCount = user.UnReadAlertQueueCount,
                TopMenu = includeMenu ? user.Menu : null,
                TopMenuUpdated = includeMenu,
                AppLogoBytes = includeMenu ? Logo() : null,
                AppLogoBytesUpdated = includeMenu,
                LangPacks = includeLangpacks ? data.LangPacks[user.User.UserLanguageOptionId] : null,
                LangPacksUpdated = includeLangpacks
            }));
        }

        (int, object) Attachment(HttpRequest request, System.Collections.Generic.Dictionary<int, AttachmentEntity> attachments)
        {
            if (LiveSession(request) == null)
                return Error(401, "SessionInvalid");
            return attachments.TryGetValue(QueryInt(request, "Id"), out var attachment) ? (200, attachment) : Error(404, "app.attachment.notfound");
        }

        /// <summary>The session of the request's sessionId, when it is live and the userGuid's.</summary>
        Session LiveSession(HttpRequest request) =>
            _sessions.TryGetValue(request.Query["sessionId"].ToString(), out var session) && session.UserGuid == request.Query["userGuid"] ? session : null;

        string NewSession(string userGuid)
        {
            var sessionId = Guid.NewGuid().ToString("N");
            _sessions[sessionId] = new Session(userGuid, DateTime.UtcNow);
            return sessionId;
        }

        byte[] Logo() => File.ReadAllBytes(Path.Combine(_dataDir, "logo.png"));

        static ServerUser FindUser(ServerData data, Func<ServerUser, bool> match) => data.Users.FirstOrDefault(match);

        static int QueryInt(HttpRequest request, string name) => int.TryParse(request.Query[name], out var value) ? value : 0;

        static (int, object) Ok(string message) => (200, new { message });

        static (int, object) Error(int status, string message) => (status, new { message });

        static async Task<string> ReadGzipBody(HttpRequest request)
        {
            using (var reader = new StreamReader(new GZipStream(request.Body, CompressionMode.Decompress)))
                return await reader.ReadToEndAsync();
        }
    }
}
