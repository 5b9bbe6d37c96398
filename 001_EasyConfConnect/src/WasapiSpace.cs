using NAudio.CoreAudioApi;

namespace WasapiSpace
{
    /// <summary>
    /// Lists the WASAPI endpoints for the device choices. Each item's Description is the name the
    /// settings store: " {FriendlyName} ( {DeviceFriendlyName} )".
    /// </summary>
    public static class WasapiInterface
    {
        public sealed class AudioDeviceComboItem
        {
            public string Description;
            /// <summary>
            /// The MMDevice.
            /// </summary>
            public object Device;
        }

        /// <summary>
        /// Returns the active capture endpoints and, in devices, the same endpoints as items.
        /// </summary>
        public static List<MMDevice> InitialiseWasapiInputDevices(out List<AudioDeviceComboItem> devices)
        {
            List<MMDevice> endpoints = GetEndpoints(DataFlow.Capture, DeviceState.Active);
            devices = endpoints.Select(CreateItem).ToList();
            return endpoints;
        }

        /// <summary>
        /// The render endpoints; includeInactive adds disabled, unplugged and absent ones.
        /// </summary>
        public static List<AudioDeviceComboItem> GetWasapiControlsOutput(bool includeInactive)
        {
            DeviceState states = includeInactive ? DeviceState.All : DeviceState.Active;
            return GetEndpoints(DataFlow.Render, states).Select(CreateItem).ToList();
        }

        private static List<MMDevice> GetEndpoints(DataFlow flow, DeviceState states)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                return enumerator.EnumerateAudioEndPoints(flow, states).ToList();
            }
        }

        private static AudioDeviceComboItem CreateItem(MMDevice device)
        {
            return new AudioDeviceComboItem
            {
                Description = string.Format(@" {0} ( {1} )", device.FriendlyName, device.DeviceFriendlyName),
                Device = device
            };
        }
    }
}
