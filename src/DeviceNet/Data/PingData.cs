/*
 * Holds a ping's type and a test value, and is tied to PingDataFormatter by its attribute.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(PingDataFormatter))]
        internal class PingData {
                public PingType PingType { get; set; }
                public uint TestData { get; set; }

                public PingData() { }

                public PingData(PingType pingType, uint testData) {
                        PingType = pingType;
                        TestData = testData;
                }
        }
}
