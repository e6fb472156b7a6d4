// The data of the web API stand-in (see ApiServer.cs), as data.json holds it.
using System.Collections.Generic;
using System.IO;
using BelbeTro.MobileClient.Entities;
using Newtonsoft.Json;

namespace BelbeTro.Stubs.Server
{
    public class ServerData
    {
        /// <summary>RefreshCounter gives a session older than this a new id.</summary>
        public int SessionRenewSeconds { get; set; }
        public MaintenanceMode Maintenance { get; set; }
        public List<ServerUser> Users { get; set; }
        public Dictionary<int, Dictionary<string, string>> LangPacks { get; set; }
        public Dictionary<int, AttachmentEntity> Attachments { get; set; }
        public Dictionary<int, AttachmentEntity> PointAttachments { get; set; }

        public static ServerData Load(string file) => JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(file));
    }

    public class ServerUser
    {
        public string Password { get; set; }
        public int UnreadMessageCount { get; set; }
        public int UnReadAlertQueueCount { get; set; }
        public MobileUser User { get; set; }
        public MobileMenu Menu { get; set; }
    }
}
