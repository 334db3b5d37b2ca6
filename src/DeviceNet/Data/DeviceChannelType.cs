namespace DeviceNet.Data
{
    /// <summary>
    /// The channel a device alive message offers; the finder connects only to a data channel.
    /// </summary>
    internal enum DeviceChannelType : byte
    {
        Unknown = 0,
        DataChannel = 1
    }
}
