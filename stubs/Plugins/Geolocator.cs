// Stand-in for Plugin.Geolocator: the GPS. A position request asks on the console for
// "latitude longitude"; an empty answer is no fix (null).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Gps();

        class Gps : IGeolocator
        {
            public double DesiredAccuracy { get; set; }

            /// <summary>
            /// This stub ignores timeout, token and includeHeading and answers synchronously from
            /// the console, while the real Plugin.Geolocator uses the timeout and token to end a
            /// pending request.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                while (true)
                {
                    string[] answer = DevicePrompt.Ask("gps: latitude longitude (empty: no fix)?")
                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (answer.Length == 0)
                        return Task.FromResult<Position>(null);
                    if (answer.Length == 2
                        && double.TryParse(answer[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                        && double.TryParse(answer[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude))
                        return Task.FromResult(new Position { Latitude = latitude, Longitude = longitude });
                    Console.WriteLine("two numbers, please");
                }
            }
        }
    }
}
