/*
 * Caches the signed-in user's login in a local SQLite file. A login is stored as one user row, one
 * session row holding JSON copies of the session, user and menu, and one row per language-pack
 * entry. Each method opens its own connection to the same path. The user and language packs are
 * also held in static fields, which GetUser and GetAllLangPackData fill lazily; the update methods
 * that touch those tables refresh them by calling these with force. Language packs not yet stored
 * are fetched from the server, which writes them back through SQLUpdateLangpacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using BelbeTro.Mobile.Code.Entities;
using BelbeTro.Mobile.Interfaces;
using BelbeTro.Mobile.Services;
using BelbeTro.MobileClient.Entities;
using Xamarin.Forms;

namespace BelbeTro.Mobile.Database
{
    public class SQLiteHelper
    {
        static string _dbName = "TreedTrackingDb.db3";
        /// <summary>
        /// Every connection in this class opens this one path, so all tables share a single file.
        /// </summary>
        static string _dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), _dbName);

        /// <summary>
        /// Cached copy of the single user row. GetUser returns it without a query until it is
        /// forced or the field is null, and ClearAllTables resets it.
        /// </summary>
        static SQLUser User;

        /// <summary>
        /// Cached language-pack rows, where null means not loaded yet. GetAllLangPackData loads
        /// them on first use or when forced.
        /// </summary>
        static List<SQLLangPackData> LangPacks;

        static bool TableExists(string tableName, SQLiteConnection connection)
        {
            var mapping = new TableMapping(typeof(System.Data.SqlDbType));
            // Looks the name up in sqlite_master. The result is judged by row count alone, so the
            // mapping type only serves to shape the query call.
            var tables = connection.Query(mapping, "SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?", tableName);
            return tables.Count > 0;
        }

        #region Set
        /// <summary>
        /// Replaces the whole cached login in one transaction. Each table is created on first use
        /// or emptied, then refilled, and the Commit at the end makes the three tables change
        /// together.
        /// </summary>
        internal static void SQLStoreUserSessionEntity(UserSessionEntity data, string password)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                sqlconn.BeginTransaction();
                #region SQLUser
                // User Table
                if (!TableExists("SQLUser", sqlconn))
                {
                    sqlconn.CreateTable<SQLUser>();
                }
                else
                {
                    // Emptying the table before the insert keeps at most one user row.
                    sqlconn.DeleteAll<SQLUser>();
                }

                // Data to save
                SQLUser user = new SQLUser()
                {
                    UserId = data.CurrentUser.UserId,
                    UserIdGuid = data.UserSession.UserIdGuid,
                    SessionId = data.UserSession.SessionId,
                    HeaderLogo = data.AppLogoBytes,
                    UrlCurrent = data.CurrentUser.UrlCurrent,
                    Username = data.CurrentUser.UserName,
                    ThemeId = data.CurrentUser.DistributorThemeId,
                    Name = data.CurrentUser.DisplayName
                };

                // Save Data
                sqlconn.Insert(user);
                // The password goes to the phone's secure storage, not into the database file.
                DependencyService.Get<ISecureStorage>().Set("Password", password);
                #endregion

                #region SQLSessionData
                //Session Table
                if (!TableExists("SQLSessionData", sqlconn))
                    sqlconn.CreateTable<SQLSessionData>();
                else
                    sqlconn.DeleteAll<SQLSessionData>();
                // Data to save
                SQLSessionData session = new SQLSessionData()
                {
                    UserSession = JsonConvert.SerializeObject(data.UserSession),
                    CurrentUser = JsonConvert.SerializeObject(data.CurrentUser),
                    TopMenu = JsonConvert.SerializeObject(data.TopMenu),
                    AppLogoBytes = data.AppLogoBytes,
                };
                // Save Data
                sqlconn.Insert(session);
                #endregion

                #region SQLLangPackData
                // Language Table
                if (!TableExists("SQLLangPackData", sqlconn))
                    sqlconn.CreateTable<SQLLangPackData>();
                else
                    sqlconn.DeleteAll<SQLLangPackData>();

                // Data to save
                foreach (var langpack in data.LangPacks)
                {
                    SQLLangPackData language = new SQLLangPackData() { Code = langpack.Key, Description = langpack.Value };
                    // Save Data
                    if (sqlconn.Table<SQLLangPackData>().Where(x => x.Code == langpack.Key).Count() > 0)
                        sqlconn.Update(language);
                    else
                        sqlconn.Insert(language);
                }
                #endregion

                // Until Commit runs, the deletes and inserts above are not committed.
                sqlconn.Commit();
            }
        }

        /// <summary>
        /// Rewrites the single session row with a new logo: it reads the row, sets the bytes, then
        /// deletes all rows and inserts the changed one. The delete-and-insert stands in for
        /// Update, which sqlite-net can't apply to SQLSessionData because it has no primary key.
        /// </summary>
        internal static void SQLUpdateLogo(byte[] data)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                session.AppLogoBytes = data;
                if (TableExists("SQLSessionData", sqlconn))
                    sqlconn.DeleteAll<SQLSessionData>();
                // Save Data
                sqlconn.Insert(session);
            }
        }

        /// <summary>
        /// Changes the stored user's theme through Update, which works here because UserId is the
        /// primary key.
        /// </summary>
        internal static void SQLUpdateTheme(int data)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLUser instance = sqlconn.Table<SQLUser>().FirstOrDefault();
                instance.ThemeId = data;

                // Save Data
                sqlconn.Update(instance);
                // Without this forced reload, the static User would keep the old ThemeId for every
                // later GetUser call.
                GetUser(true);
            }
        }

        /// <summary>
        /// Stores a new session id on the user row only. The JSON session in SQLSessionData, read
        /// by GetUserSession, keeps its earlier value.
        /// </summary>
        internal static void SQLUpdateSession(string data)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLUser instance = sqlconn.Table<SQLUser>().FirstOrDefault();
                instance.SessionId = data;

                // Save Data
                sqlconn.Update(instance);
                GetUser(true);
            }
        }

        /// <summary>
        /// Uses the same delete-and-insert rewrite as SQLUpdateLogo, storing the menu as JSON for
        /// GetTopMenu to read back.
        /// </summary>
        internal static void SQLUpdateMenu(MobileMenu data)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                session.TopMenu = JsonConvert.SerializeObject(data);
                if (TableExists("SQLSessionData", sqlconn))
                    sqlconn.DeleteAll<SQLSessionData>();
                // Save Data
                sqlconn.Insert(session);
            }
        }

        /// <summary>
        /// Replaces every language-pack row with the given dictionary in one transaction.
        /// Dictionary keys are unique, so after the table is emptied each entry is inserted exactly
        /// once.
        /// </summary>
        internal static void SQLUpdateLangpacks(Dictionary<string,string> data)
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                sqlconn.BeginTransaction();
                // Language Table
                if (!TableExists("SQLLangPackData", sqlconn))
                    sqlconn.CreateTable<SQLLangPackData>();
                else
                    sqlconn.DeleteAll<SQLLangPackData>();

                // Data to save
                foreach (var langpack in data)
                {
                    SQLLangPackData language = new SQLLangPackData() { Code = langpack.Key, Description = langpack.Value };
                    // Save Data
                    if (sqlconn.Table<SQLLangPackData>().Where(x => x.Code == langpack.Key).Count() > 0)
                        sqlconn.Update(language);
                    else
                        sqlconn.Insert(language);
                }

                sqlconn.Commit();
                // Reloads the static LangPacks after the commit so GetAllLangPackData serves the
                // new entries.
                GetAllLangPackData(true);
            }
        }
        #endregion

        #region Get
        internal static UserSessionEntity.UserSessionToken GetUserSession()
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                // Gives an empty token instead of null when there is no session row or no stored
                // JSON, so callers can read its fields before any login.
                return (session != null && session.UserSession!=null) ?  
                    JsonConvert.DeserializeObject<UserSessionEntity.UserSessionToken>(session.UserSession) : 
                    new UserSessionEntity.UserSessionToken();
            }
        }

        /// <summary>
        /// Returns the cached row unless it is null or force is set. With no SQLUser table it
        /// returns a fresh empty SQLUser without caching it, so the next call checks again. With an
        /// empty table it caches and returns null.
        /// </summary>
        internal static SQLUser GetUser(bool force = false)
        {
            if (User == null || force)
                using (var sqlconn = new SQLiteConnection(_dbPath, true))
                {
                    // Retrieve Session Data
                    if (!TableExists("SQLUser", sqlconn))
                        return new SQLUser();
                    User = sqlconn.Table<SQLUser>().FirstOrDefault();
                }
            return User;
        }

        /// <summary>
        /// Loads language packs from the table if it exists. Otherwise it asks the server, and as a
        /// last resort it builds them from the settings' langpack entries for the current language
        /// option.
        /// </summary>
        internal static List<SQLLangPackData> GetAllLangPackData(bool force = false)
        {
            if(LangPacks == null || force)
                using (var sqlconn = new SQLiteConnection(_dbPath, true))
                {
                    // Retrieve Session Data
                    if (!TableExists("SQLLangPackData", sqlconn))
                    {
                        // On success, the server call stores the packs through SQLUpdateLangpacks,
                        // whose forced reload sets LangPacks; FetchDefaultLangPack then assigns
                        // the same list again.
                        FetchDefaultLangPack();
                        // Null here means the server call reported an error, because
                        // LoginLangPacks returns null in that case.
                        if(LangPacks == null)
                        {
                            System.Console.WriteLine("Lang Packs Null");
                            // Each returned element's local name becomes the Code and its value
                            // the Description. These fallback rows live only in memory and are not
                            // written to the table.
                            LangPacks = Settings.GetConfigValueList("langpack", "id", Settings.LanguageOptionId.ToString()).Select(
                              n => new SQLLangPackData { Description = n.Value, Code = n.Name.LocalName }).ToList();
                        }
                    }
                    else
                        LangPacks = sqlconn.Table<SQLLangPackData>().ToList();
                }
            return LangPacks;
        }

        /// <summary>
        /// Calls the server synchronously by blocking on Task.Run. The result, null when the call
        /// failed, replaces LangPacks.
        /// </summary>
        internal static void FetchDefaultLangPack()
        {
            try
            {
                System.Console.WriteLine("FetchDefaultLangPack");
                LangPacks = Task.Run(async () => await SessionService.LoginLangPacks(Settings.LanguageOptionId)).Result;
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads back the JSON user stored at login, so a session row must already exist.
        /// </summary>
        internal static MobileUser GetCurrentUserData()
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                return JsonConvert.DeserializeObject<MobileUser>(session.CurrentUser);
            }
        }

        /// <summary>
        /// Deserializes the menu stored at login or by SQLUpdateMenu, and like the other readers it
        /// expects a session row.
        /// </summary>
        internal static MobileMenu GetTopMenu()
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                return JsonConvert.DeserializeObject<MobileMenu>(session.TopMenu);
            }
        }

        /// <summary>
        /// Returns the logo bytes set at login or by SQLUpdateLogo.
        /// </summary>
        internal static byte[] GetAppLogoBytes()
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                // Retrieve Session Data
                SQLSessionData session = sqlconn.Table<SQLSessionData>().FirstOrDefault();
                return session.AppLogoBytes;
            }
        }
        #endregion

        /// <summary>
        /// Clears the local login: the cached User, the user and session rows, and the stored
        /// password. Language-pack rows and the static LangPacks are kept. It always returns true.
        /// </summary>
        internal static bool ClearAllTables()
        {
            using (var sqlconn = new SQLiteConnection(_dbPath, true))
            {
                User = null;
                sqlconn.DeleteAll<SQLUser>();
                DependencyService.Get<ISecureStorage>().Remove("Password");
                sqlconn.DeleteAll<SQLSessionData>();
                return true;
            }
        }
    }
}
