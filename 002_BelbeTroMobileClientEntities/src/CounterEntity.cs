/*
 * Plain data holder with ids, a menu, raw logo bytes, string-keyed language packs, two unread
 * counts and three flags, and no logic.
 */
using System.Collections.Generic;

namespace BelbeTro.MobileClient.Entities {
    public class CounterEntity {
        public int ThemeId;
        public string SessionId;
        public MobileMenu TopMenu;
        public byte[] AppLogoBytes;
        public Dictionary<string, string> LangPacks;

        public int UnReadAlertQueueCount { get; set; }
        public int UnreadMessageCount { get; set; }

        /// <summary>
        /// Nothing here ties these flags to their fields, so setting TopMenu leaves TopMenuUpdated
        /// unchanged.
        /// </summary>
        public bool TopMenuUpdated { get; set; }
        public bool AppLogoBytesUpdated { get; set; }
        public bool LangPacksUpdated { get; set; }
    }
}
