/*
 * Platform hook that maps a file name to a local path.
 */
namespace BelbeTro.Mobile.Interfaces
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
