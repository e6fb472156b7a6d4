namespace BelbeTro.MobileClient.Enumerations.WebService {
    /// <summary>
    /// Why a session ended; sent to the server as an int with the sign-in and the logout.
    /// </summary>
    public enum LogoutType {
        LOGOUT_REASON_USER_SESSION_EXPIRED = 1,
        LOGOUT_REASON_SESSION_EXPIRED = 2
    }
}
