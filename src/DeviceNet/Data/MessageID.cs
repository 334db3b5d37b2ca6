/*
 * Message ID constants shared by devices, plus the ping type and ping result codes.
 */
using System.Linq;

namespace DeviceNet.Data
{
    static class MessageID
    {
        /// <summary>
        /// The low IDs are plain decimals, and some requests are followed by an ID one higher, such
        /// as PingHost 48 and PingHostResponse 49.
        /// </summary>
        public const ushort DeviceAlive = 32;
        public const ushort HostAlive = 33;
        public const ushort DeviceAliveReceived = 34;
        public const ushort MessageNotSupported = 40;
        public const ushort PingHost = 48;
        public const ushort PingHostResponse = 49;
        public const ushort SetAutoShotSaveMode = 50;
        public const ushort SavedBallShot = 51;
        public const ushort SavedClubShot = 52;
        public const ushort Error = 53;
        public const ushort ErrorAck = 54;

        /// <summary>
        /// From here on, each response ID is its request ID plus 0x1000, such as Ping 0x200 and
        /// PingResponse 0x1200.
        /// </summary>
        public const ushort GetLastShotFile = 0x0000010D;
        public const ushort GetLastShotFileResponse = 0x0000110D;

        public const ushort Ping = 0x00000200;                      // ping from host to test if still connected
        public const ushort PingResponse = 0x00001200;

        public const ushort GetDeviceInfo = 0x00000202;
        public const ushort GetDeviceInfoResp = 0x00001202;

        public const ushort ResetAlarm = 0x00000204;
        public const ushort ResetAlarmResponse = 0x00001204;
    }

    enum PingType : uint
    {
        Ping = 1
    }

    enum PingResult : uint
    {
        /// <summary>
        /// Zero is InvalidType, so an uninitialized PingResult never reads as Success.
        /// </summary>
        InvalidType = 0,
        Success = 1
    }
}
