/*
 * Gathers small page helpers: the top bar colour, reading a stream into bytes, and permission
 * checks that ask the user only when a permission is not yet granted. The three permission methods
 * share CheckPermissions and differ only in the permission they pass.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Jaldatra.CydeTro.Utils
{
    public static class GeneralUtils
    {
        public static Color ChangeTopBarBackground()
        {
            return StaticKeys.BUTTON_BACKGROUND_COLOR;
        }

        /// <summary>
        /// The stream is read from its current position to the end and then disposed here, so the
        /// caller must not use it afterwards; an empty stream gives an empty array.
        /// </summary>
        public static byte[] ConverteStreamToByteArray(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                stream.Dispose();
                return memoryStream.ToArray();
            }
        }

        public static Task<bool> CheckCameraPermissions()
        {
            return CheckPermissions(Permission.Camera);
        }

        public static Task<bool> CheckStoragePermissions()
        {
            return CheckPermissions(Permission.Storage);
        }

        public static Task<bool> CheckLocationPermissions()
        {
            return CheckPermissions(Permission.Location);
        }

        // Asks for the permission when it is not granted yet; true once it is granted.
        static async Task<bool> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // TryGetValue overwrites status even when the reply lacks this permission, setting
                // it to the enum's default value.
                results.TryGetValue(permission, out status);
            }
            return status == PermissionStatus.Granted;
        }
    }
}
