// Stand-in for the Xam.Plugin.Geolocator package (not served here): a device with no GPS. It
// answers the fix that it was last given (SetPosition), none at first, and then both calls give
// null.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public class CrossGeolocator
    {
        public static bool IsSupported => true;

        public static CrossGeolocator Current { get; } = new CrossGeolocator();

        Position _fix;

        public double DesiredAccuracy { get; set; }

        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        public void SetPosition(Position fix) => _fix = fix;

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(_fix);

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            Task.FromResult(_fix);
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
