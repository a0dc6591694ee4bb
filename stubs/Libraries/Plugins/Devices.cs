// Stand-ins for the device plugins Xam.Plugin.Connectivity, .DeviceInfo, .Geolocator and .Media
// (not served by any registry). Each device is a plain object whose state the phone host's
// commands and the tests set: network, the device's id and version, GPS and its position, and
// the camera with the picture it takes.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
        string AppVersion { get; }
        string AppBuild { get; }
    }

    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id { get; set; } = "PHONE-" + Environment.MachineName;
        public string AppVersion { get; set; } = "1.0";
        public string AppBuild { get; set; } = "1";
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public class GeolocatorImplementation
    {
        public bool IsGeolocationEnabled { get; set; } = true;
        public double Latitude { get; set; } = 19.0760;
        public double Longitude { get; set; } = 72.8777;

        /// <summary>Fails as a phone does when location is off.</summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null)
        {
            if (!IsGeolocationEnabled)
                throw new InvalidOperationException("Location is off.");
            return Task.FromResult(new Position { Latitude = Latitude, Longitude = Longitude });
        }
    }

    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; } = 100;
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly byte[] data;
        public MediaFile(byte[] data) { this.data = data; }
        public Stream GetStream() { return new MemoryStream(data, false); }
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public class MediaImplementation
    {
        public bool IsCameraAvailable { get; set; } = true;

        /// <summary>What the camera sees: a 1x1 PNG unless the host or a test sets a picture.</summary>
        public byte[] Picture { get; set; } = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable)
                throw new NotSupportedException("No camera available.");
            return Task.FromResult(new MediaFile(Picture));
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}
