/*
 * Camera positions, numbered 0 to 3 from left outboard to right outboard.
 */
namespace DeviceNet.Data.Gch
{
    internal enum GchCameraID
    {
        LeftOutboard = 0,
        LeftInboard = 1,
        RightInboard = 2,
        RightOutboard = 3
    }
}
