/*
 * Holds a device error report (transaction ID, numeric code and severity) that
 * ErrorMessageFormatter moves through a 9-byte payload, and adds a text form of the code.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(ErrorMessageFormatter))]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "uint", Justification = "uint is more familiar to embedded engineers (our audience) " +
                "than UInt32.")]
        internal class ErrorMessageData {
                public uint TransactionID { get; set; }
                public uint ErrorCode { get; set; }
                public ErrorSeverity Severity { get; set; }

                /// <summary>
                /// The hundreds pick a letter offset from 0x40, and the remainder is appended as a
                /// decimal number. For example, ErrorCode 312 gives 3 → 'C' and 12, so "C12"; 305
                /// gives "C5", with no zero padding.
                /// </summary>
                public string ErrorString {
                        get {
                                uint asciiHex = ErrorCode / 100;
                                string asciiInt = Convert.ToString(ErrorCode - (asciiHex * 100));
                                return ((char)(asciiHex + 0x40)).ToString() + asciiInt;
                        }
                }

                public ErrorMessageData() { }
        }
}
