/*
 * Plain data holder with a maintenance flag and two strings.
 */
namespace BelbeTro.MobileClient.Entities {
    public class MaintenanceMode {
        public bool IsMaintenanceMode { get; set; }

        public string LangPack { get; set; }
        public string Message { get; set; }
    }
}
