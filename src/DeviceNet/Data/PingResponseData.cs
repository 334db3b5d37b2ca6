/*
 * Holds a ping outcome together with TestDataInverse. Result is a public field rather than a
 * property, and both keep default values when the parameterless constructor is used.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(PingResponseDataFormatter))]
        internal class PingResponseData {
                public PingResult Result;
                public uint TestDataInverse { get; set; }

                public PingResponseData() { }

                public PingResponseData(PingResult result, uint testDataInverse) {
                        Result = result;
                        TestDataInverse = testDataInverse;
                }
        }
}
