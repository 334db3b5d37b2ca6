/*
 * Message ID constants for calibration traffic.
 */
namespace DeviceNet.Data.Gch
{
    static class GchMessageID
    {
        #region Calibration Messages

        public const ushort WandSampleData = 0x0000003C;
        public const ushort CalibrationFinished = 0x0000003D;
        public const ushort StartCalibration = 0x0000022F;
        public const ushort StopCalibration = 0x00000230;
        public const ushort ProcessFloorWand = 0x00000231;
        /// <summary>
        /// Differs from ProcessFloorWand by 0x1000, the same request/response pairing that
        /// MessageID uses.
        /// </summary>
        public const ushort ProcessFloorWandResponse = 0x00001231;

        #endregion Calibration Messages;
    }
}
