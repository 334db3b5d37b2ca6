/*
 * Carries a device's identity strings and maps the product and model text onto enum values. It is
 * filled by DeviceInfoFormatter or copied field by field from a device-alive message. Every
 * property starts as an empty string, so a freshly built instance gives the equality comparer and
 * the switches no nulls.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(DeviceInfoFormatter))]
        internal class DeviceInfo : IDeviceInfo {
                public string ProductName { get; set; }
                public string SerialNumber { get; set; }
                public string ModelNumber { get; set; }
                public string DateOfManufacture { get; set; }
                public string HWVersion { get; set; }

                public DeviceInfo() {
                        ProductName = string.Empty;
                        SerialNumber = string.Empty;
                        ModelNumber = string.Empty;
                        DateOfManufacture = string.Empty;
                        HWVersion = string.Empty;
                }

                /// <summary>
                /// Exact, case-sensitive match on ProductName; any other text, including an empty
                /// name, yields DeviceProductType.Unknown.
                /// </summary>
                public DeviceProductType GetDeviceProductType() {
                        switch (ProductName) {
                                case "GCHawk": return DeviceProductType.GCHawk;
                                case "Falcon": return DeviceProductType.Falcon;
                                default: return DeviceProductType.Unknown;
                        }
                }

                /// <summary>
                /// Same scheme for ModelNumber: "GCH100" and "FF100" map to their members, and
                /// everything else maps to Unknown.
                /// </summary>
                public DeviceModelType GetDeviceModelType() {
                        switch (ModelNumber) {
                                case "GCH100": return DeviceModelType.GCH100;
                                case "FF100": return DeviceModelType.FF100;
                                default: return DeviceModelType.Unknown;
                        }
                }
        }
}
