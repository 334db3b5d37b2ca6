namespace DeviceNet.Data
{
    internal interface IDeviceInfo
    {
        /// <summary>
        /// Identifying strings reported by the device.
        /// </summary>
        string ProductName { get; set; }

        string SerialNumber { get; set; }

        string ModelNumber { get; set; }
    }
}
