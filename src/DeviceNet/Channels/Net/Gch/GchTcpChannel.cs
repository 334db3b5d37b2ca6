/*
 * Adds Gch-specific requests on top of DeviceTcpChannel: calibration start and stop, a firmware
 * version query, a file existence check and a calibration file upload. Each builds a payload,
 * either an empty array or one written with a BinaryWriter, and sends it as a Message with a
 * numeric ID through the base channel. Where a reply is awaited, its payload is decoded at fixed
 * offsets.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DeviceNet.Data.Gch;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net.Gch {
    internal class GchTcpChannel : DeviceTcpChannel {
        private const int WaitForDeviceToConsumeCalibrationFileDelaySec = 20;

        /// <summary>
        /// Sends with an empty payload; no reply is read here.
        /// </summary>
        public Task StartCalibration() {
            return SendAsync(new Message(GchMessageID.StartCalibration, new byte[] {}));
        }

        public Task StopCalibration() {
            return SendAsync(new Message(GchMessageID.StopCalibration, new byte[] {}));
        }

        public async Task<GchVersionData> GetVersionData(double timeout_ms = DeviceNetConstants.DefaultTimeout) {
            var responsePayload =
                (await SendReceiveAsync(new Message(515, Array.Empty<byte>()),
                    4611, timeout_ms).ConfigureAwait(false)).Message.Payload;
            // Five 32-bit values at offsets 0, 4, 8, 12 and 16 in machine byte order, so the reply
            // needs at least 20 bytes or BitConverter throws.
            return new GchVersionData() {
                TivaFirmwareVersion = BitConverter.ToUInt32(responsePayload, 0),
                TivaBuildNumber = BitConverter.ToUInt32(responsePayload, 4),
                DspFirmwareVersion = BitConverter.ToUInt32(responsePayload, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(responsePayload, 12),
                FpgaFirmwareVersion = BitConverter.ToUInt32(responsePayload, 16)
            };
        }

        public async Task<bool> FileExists(string filename) {
            using (var ms = new MemoryStream()) {
                using (var bw = new BinaryWriter(ms)) {
                    // Raw UTF-8 bytes with no length prefix or terminator; the payload length
                    // alone delimits the name.
                    bw.Write(Encoding.UTF8.GetBytes(filename));
                    var payload = ms.ToArray();

                    var response =
                        await SendReceiveAsync(new Message(585, payload),
                            4681, 10_000.0).ConfigureAwait(false);

                    using (var mem = new MemoryStream(response.Message.Payload)) {
                        using (var br = new BinaryReader(mem)) {
                            // The reply's first Int32 is non-negative when the file exists; fewer
                            // than four bytes throws EndOfStreamException.
                            return br.ReadInt32() >= 0;
                        }
                    }
                }
            }
        }

        
        public async Task<string> SendCalibrationFile(byte[] fwData, bool isFalcon) {
            const byte fileTypeReplace = 0x07;

            const double transferTimeoutSec = 60.0;
            const byte responseError = 0x01;

            byte[] payload;

            using (var ms = new MemoryStream()) {
                using (var bw = new BinaryWriter(ms)) {
                    // Two layouts: with isFalcon, a one-byte name length, the 10-byte name and the
                    // data with no length field; otherwise a 0x07 type byte, a uint32 length and
                    // the data. For 100 bytes of data that gives 111 versus 105 bytes.
                    if (isFalcon) {
                        var preface = Encoding.UTF8.GetBytes("cal.bin.ef");
                        bw.Write((byte) preface.Length);
                        bw.Write(preface);
                        bw.Write(fwData);
                    } else {
                        bw.Write(fileTypeReplace);
                        bw.Write((uint) fwData.Length);
                        bw.Write(fwData);
                    }

                    payload = ms.ToArray();
                }
            }

            var response = await SendReceiveAsync(
                new Message(532, payload),
                4628, transferTimeoutSec * 1000).ConfigureAwait(false);

            // Returns null on success and error text otherwise; only a first byte of 0x01 counts
            // as an error.
            if (response.Message.Payload.Length == 0) {
                return string.Format("Device response to SendFile has 0 length payload");
            }

            if (response.Message.Payload[0] == responseError) {
                return string.Format("Device responded to SendFile message with error code: {0}",
                    response.Message.Payload[0]);
            }

            if (!isFalcon) {
                return null;
            }


            // With isFalcon, the upload counts as done only once the file is gone. Polls run back
            // to back, and each FileExists may wait up to 10 s, so the total wait can exceed 20 s.
            var maxFileWaitTime = TimeSpan.FromSeconds(WaitForDeviceToConsumeCalibrationFileDelaySec);
            var startTime = DateTime.Now;
            while (await FileExists("cal.bin.ef")) {
                if (DateTime.Now - startTime > maxFileWaitTime) {
                    return string.Format("Device failed to consume file within {0} seconds",
                        maxFileWaitTime.TotalSeconds);
                }
            }

            return null;
        }

    }
}
