/*
 * Defines the SQLite row types for the cached session, the language-pack entries and the signed-in
 * user. SQLiteHelper keeps at most one user row and one session row, replacing them on each store.
 */
using SQLite;

namespace BelbeTro.Mobile.Database
{
    [Table("SQLSessionData")]
    public class SQLSessionData
    {
        public string UserSession { get; set; }

        public string CurrentUser { get; set; }

        public string TopMenu { get; set; }

        public byte[] AppLogoBytes { get; set; }
    }

    [Table("SQLLangPackData")]
    public class SQLLangPackData
    {
        /// <summary>
        /// Code is the primary key, so each language-pack key has one row.
        /// </summary>
        [PrimaryKey]
        public string Code { get; set; }
        public string Description { get; set; }
    }

    [Table("SQLUser")]
    public class SQLUser
    {
        [PrimaryKey, AutoIncrement]
        public int UserId { get; set; }

        public string UserIdGuid { get; set; }

        public string Username { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// SQLiteHelper never sets this, so it stays empty; the password goes to secure storage
        /// instead.
        /// </summary>
        public string Password { get; set; } = "";

        public string UrlCurrent { get; set; } = "";

        public string SessionId { get; set; }

        public byte[] HeaderLogo { get; set; }

        public int ThemeId { get; set; }
    }
}
