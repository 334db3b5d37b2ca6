/*
 * Device error severity levels, each stored in a single byte.
 */
namespace DeviceNet.Data
{
    internal enum ErrorSeverity : byte
    {
        Minor = 0,
        Major = 1,
        Assert = 2,
    }
}
