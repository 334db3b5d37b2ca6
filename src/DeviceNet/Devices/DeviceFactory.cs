/*
 * Picks the device class from the model type read off the device info: GCH100 yields a GCHawk,
 * FF100 a Falcon, and any other model a plain Device.
 */
using DeviceNet.Channels.Net;
using DeviceNet.Data;

namespace DeviceNet.Devices
{
    internal static class DeviceFactory
    {
        public static IDevice CreateDevice(DeviceInfo deviceInfo)
        {
            // Only the specialised classes take this product type; a plain Device reads its own.
            var productType = deviceInfo.GetDeviceProductType();
            var modelType = deviceInfo.GetDeviceModelType();

            switch (modelType)
            {
                case DeviceModelType.GCH100:
                    return new GCHawk(deviceInfo, productType, modelType);

                case DeviceModelType.FF100:
                    return new Falcon(deviceInfo, productType, modelType);

                default:
                    return new Device(deviceInfo);
            }
        }
    }
}
