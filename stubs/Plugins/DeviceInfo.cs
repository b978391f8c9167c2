// Stand-in for Plugin.DeviceInfo: the device's id is this machine's id as the system keeps it, else
// the machine's name.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation
    {
        public string Id
        {
            get
            {
                const string machineId = "/etc/machine-id";
                string id = File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : "";
                return id != "" ? id : Environment.MachineName;
            }
        }
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}
