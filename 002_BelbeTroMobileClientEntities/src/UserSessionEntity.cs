using System.Collections.Generic;

namespace BelbeTro.MobileClient.Entities {
    /// <summary>
    /// The answer to a sign-in: the user, the session token, the menu, the logo and the language
    /// pack of the user's language.
    /// </summary>
    public class UserSessionEntity {
        public UserSessionToken UserSession { get; set; }
        public MobileUser CurrentUser { get; set; }
        public MobileMenu TopMenu { get; set; }
        public byte[] AppLogoBytes { get; set; }
        public Dictionary<string, string> LangPacks { get; set; }

        public class UserSessionToken {
            public string UserIdGuid { get; set; }
            public string SessionId { get; set; }
        }
    }
}
