/*
 * Declares platform file services: store location, folder path, saving bytes, opening by MIME
 * type.
 */
using BelbeTro.Mobile.Code;
using Xamarin.Forms;

namespace BelbeTro.Mobile.Code
{
    public interface IFileHelperService
    {
        string GetFileStoreLocation();
        void OpenFile(string path, string mimeType);
        void SaveFile(string fileName, byte[] file);
        string GetFolderPath();
    }
}
