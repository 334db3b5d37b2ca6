/*
 * Holds the single transaction ID of an error-ack message, which ErrorMessageAckFormatter writes
 * as a 4-byte payload.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(ErrorMessageAckFormatter))]
        internal class ErrorMessageAckData {
                public uint TransactionID { get; set; }

                public ErrorMessageAckData(uint transactionID) {
                        TransactionID = transactionID;
                }

                public ErrorMessageAckData() { }
        }
}
