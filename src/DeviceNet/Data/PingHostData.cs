/*
 * Pairs a test word with a flag that says whether the message is a response; the parameterless
 * constructor leaves these as false and 0.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(PingHostDataFormatter))]
        internal class PingHostData {
                public bool IsResponse { get; set; }
                public uint TestWord { get; set; }

                public PingHostData() { }

                public PingHostData(bool isResponse, uint testWord) {
                        IsResponse = isResponse;
                        TestWord = testWord;
                }
        }
}
