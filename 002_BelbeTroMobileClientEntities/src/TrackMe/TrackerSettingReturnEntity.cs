/*
 * TrackerSettingsReturnEntity bundles two identifier strings, string-keyed language packs, a
 * success flag and a message with a list of TrackerSetting entries.
 */
using System.Collections.Generic;

namespace BelbeTro.MobileClient.Entities.TrackMe {
    public class TrackerSettingsReturnEntity {
        public string ActivationCode { get; set; }
        public string Imei { get; set; }

        public Dictionary<string, string> LangPacks { get; set; }

        public List<TrackerSetting> TrackerSettings { get; set; }

        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Value is a plain string, so a reader that needs a typed setting must parse it.
    /// </summary>
    public class TrackerSetting {
        public string Name { get; set; }
        public string Value { get; set; }
        public string LangPack { get; set; }
        public bool AllowMap { get; set; }
    }
}
