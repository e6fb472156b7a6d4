// Stand-ins for the phone's platform services that the app asks DependencyService for.
using System;
using System.Collections.Concurrent;
using System.IO;
using BelbeTro.Mobile;
using BelbeTro.Mobile.Code;
using BelbeTro.Mobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BelbeTro.Stubs.Host
{
    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// A phone's screen in portrait.
    /// </summary>
    class ScreenInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// Saves files into the host's folder; opening one would hand it to the phone's viewer, and
    /// here prints it.
    /// </summary>
    public class FileHelperService : IFileHelperService
    {
        readonly string _folder;

        public FileHelperService(string folder) => _folder = folder;

        public string GetFileStoreLocation() => _folder;

        public string GetFolderPath() => _folder;

        public void SaveFile(string fileName, byte[] file)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, fileName), file);
        }

        public void OpenFile(string path, string mimeType) => Console.WriteLine($"open file: {path} ({mimeType})");
    }

    class AppVersion : IAppVersion
    {
        readonly Version _version = typeof(App).Assembly.GetName().Version;

        public string GetVersion() => _version.ToString(3);

        public int GetBuild() => _version.Revision;
    }

    /// <summary>
    /// The phone's secure storage; a keystore keeps its values encrypted, and here they are kept in
    /// memory, so they end with the host.
    /// </summary>
    class SecureStorage : ISecureStorage
    {
        readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        public string Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void Set(string key, string value) => _values[key] = value;

        public void Remove(string key) => _values.TryRemove(key, out _);
    }
}
