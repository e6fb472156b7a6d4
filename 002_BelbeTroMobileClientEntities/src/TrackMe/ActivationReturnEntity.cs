/*
 * Carries a success flag, a message, two strings, a status id and a nested
 * TrackerSettingsReturnEntity, with no logic.
 */
namespace BelbeTro.MobileClient.Entities.TrackMe {
    public class ActivationReturnEntity {
        public bool Success { get; set; }
        public string Message { get; set; }

        public string ActivationCode { get; set; }
        public string Imei { get; set; }

        public int AppStatusId { get; set; }

        public TrackerSettingsReturnEntity TrackerSettings { get; set; }
    }
}
