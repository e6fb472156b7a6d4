namespace BelbeTro.Mobile.Interfaces
{
    /// <summary>
    /// The phone's secure storage (its keystore or keychain), which keeps the stored password out
    /// of the database file.
    /// </summary>
    public interface ISecureStorage
    {
        string Get(string key);
        void Set(string key, string value);
        void Remove(string key);
    }
}
