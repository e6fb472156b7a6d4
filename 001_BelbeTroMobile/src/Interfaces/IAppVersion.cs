/*
 * Platform hook that reports the app's version string and build number.
 */
namespace BelbeTro.Mobile.Interfaces
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
