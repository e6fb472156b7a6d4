/*
 * General result wrapper with an action name, success flag, message and untyped payload.
 */
namespace BelbeTro.MobileClient.Entities {
    public class ReturnObject {
        public string Action { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Object { get; set; }
    }
}
