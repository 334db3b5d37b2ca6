/*
 * Device product families, with Unknown as the zero default value.
 */
namespace DeviceNet.Data
{
    internal enum DeviceProductType
    {
        Unknown = 0,
        GCHawk = 1,
        Falcon = 2
    }
}
