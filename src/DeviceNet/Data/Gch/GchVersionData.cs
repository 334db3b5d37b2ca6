/*
 * Keeps the firmware versions of four components, named Tiva, Dsp, Radio and Fpga, each packed
 * into one uint. It exposes them as dotted strings, as per-part getters and as ordered
 * comparisons. Tiva and Radio pack the major part in bits 24–31, minor in 16–23 and release in
 * 0–15, and Tiva's build number is held separately. Dsp and Fpga pack major, minor, release and
 * build as one byte each, from the top down. The string setters parse text, reset the packed value
 * and rebuild it part by part. Each CompareTo method orders versions part by part, most
 * significant first.
 */
using System;
using DeviceNet.Messaging;

namespace DeviceNet.Data.Gch
{
    internal sealed class GchVersionData
    {
        #region Properties

        /// <summary>
        /// Packed as major &lt;&lt; 24 | minor &lt;&lt; 16 | release; for example, 1.2.3 is
        /// 0x01020003.
        /// </summary>
        public uint TivaFirmwareVersion { get; set; }

        /// <summary>
        /// Kept as a full uint outside the packed word, so the Tiva build number is not limited to
        /// a byte.
        /// </summary>
        public uint TivaBuildNumber { get; set; }

        public uint DspFirmwareVersion { get; set; }

        public uint RadioFirmwareVersion { get; set; }

        public uint FpgaFirmwareVersion { get; set; }

        //Putting it here as a sting to allow settings from xml file
        public string TivaVersion
        {
            get
            {
                return
                    TivaMajorVersion.ToString() + "." + TivaMinorVersion.ToString() + "." + TivaReleaseVersion.ToString() +
                    "." + TivaBuildNumber.ToString();
            }

            set
            {
                // Empty pieces are dropped, so "1..2" parses like "1.2", and each piece must be a
                // decimal number or Convert throws. Both fields are zeroed first, so parts missing
                // from a short string read as 0.
                string[] versionParts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                this.TivaFirmwareVersion = 0;
                this.TivaBuildNumber = 0;

                if (versionParts.Length >= 1)
                {
                    // Major is not masked, so only its low 8 bits survive the shift; "300" would
                    // read back as major 44.
                    this.TivaFirmwareVersion = Convert.ToUInt32(versionParts[0]) << 24;
                }
                if (versionParts.Length >= 2)
                {
                    // Minor is masked to 8 bits before the shift; for example, "258" keeps only 2.
                    this.TivaFirmwareVersion = this.TivaFirmwareVersion | ((Convert.ToUInt32(versionParts[1]) & 255) << 16);
                }
                if (versionParts.Length >= 3)
                {
                    // Release is masked to its low 16 bits and ORed in without a shift.
                    this.TivaFirmwareVersion = this.TivaFirmwareVersion | (Convert.ToUInt32(versionParts[2]) & 65535);
                }
                if (versionParts.Length >= 4)
                {
                    // A fourth part sets the build number whole; any parts after the fourth are
                    // ignored.
                    this.TivaBuildNumber = Convert.ToUInt32(versionParts[3]);
                }
            }
        }

        //Putting it here as a sting to allow settings from xml file
        public string DspVersion
        {
            get
            {
                return string.Join(".", new object[] { this.DspMajorVersion, this.DspMinorVersion, this.DspReleaseVersion, this.DspBuildNumber });
            }

            set
            {
                string[] versionParts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // Zeroing first is required because the part setters below only OR bits in.
                // Without it, bits from the previous value would merge with the new parts.
                this.DspFirmwareVersion = 0;

                if (versionParts.Length >= 1)
                {
                    // Each part goes through Convert.ToByte, so a part above 255 throws
                    // OverflowException instead of being truncated.
                    this.DspMajorVersion = Convert.ToByte(versionParts[0]);
                }
                if (versionParts.Length >= 2)
                {
                    this.DspMinorVersion = Convert.ToByte(versionParts[1]);
                }
                if (versionParts.Length >= 3)
                {
                    this.DspReleaseVersion = Convert.ToByte(versionParts[2]);
                }
                if (versionParts.Length >= 4)
                {
                    this.DspBuildNumber = Convert.ToByte(versionParts[3]);
                }
            }
        }

        //Putting it here as a sting to allow settings from xml file
        public string RadioVersion
        {
            get
            {
                // Radio has no build part, so only three fields appear, as in "1.2.3".
                return this.RadioMajorVersion.ToString() + "." +
                        this.RadioMinorVersion.ToString() + "." +
                        this.RadioReleaseVersion.ToString();
            }

            set
            {
                string[] versionParts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // Parsing works as in TivaVersion but with no build number, so a fourth part is
                // ignored.
                this.RadioFirmwareVersion = 0;

                if (versionParts.Length >= 1)
                {
                    // As for Tiva, major is unmasked and keeps only its low 8 bits after the
                    // shift.
                    this.RadioFirmwareVersion = Convert.ToUInt32(versionParts[0]) << 24;
                }
                if (versionParts.Length >= 2)
                {
                    this.RadioFirmwareVersion = this.RadioFirmwareVersion | ((Convert.ToUInt32(versionParts[1]) & 255) << 16);
                }
                if (versionParts.Length >= 3)
                {
                    this.RadioFirmwareVersion = this.RadioFirmwareVersion | (Convert.ToUInt32(versionParts[2]) & 65535);
                }
            }
        }

        //Putting it here as a sting to allow settings from xml file
        public string FpgaVersion
        {
            get
            {
                return string.Join(".", new object[] { this.FpgaMajorVersion, this.FpgaMinorVersion, this.FpgaReleaseVersion, this.FpgaBuildNumber });
            }

            set
            {
                string[] versionParts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // Reset for the same reason as in DspVersion: the Fpga part setters only OR bits
                // in.
                this.FpgaFirmwareVersion = 0;

                if (versionParts.Length >= 1)
                {
                    this.FpgaMajorVersion = Convert.ToByte(versionParts[0]);
                }
                if (versionParts.Length >= 2)
                {
                    this.FpgaMinorVersion = Convert.ToByte(versionParts[1]);
                }
                if (versionParts.Length >= 3)
                {
                    this.FpgaReleaseVersion = Convert.ToByte(versionParts[2]);
                }
                if (versionParts.Length >= 4)
                {
                    this.FpgaBuildNumber = Convert.ToByte(versionParts[3]);
                }
            }
        }

        /// <summary>
        /// Gets the major version for the TIVA
        /// </summary>
        public byte TivaMajorVersion
        {
            get { return (byte)(TivaFirmwareVersion >> 24); }
        }

        /// <summary>
        /// Gets the minor version for the TIVA
        /// </summary>
        public byte TivaMinorVersion
        {
            get { return (byte)((TivaFirmwareVersion >> 16) & 0xFF); }
        }

        /// <summary>
        /// Gets the release version for the TIVA
        /// </summary>
        public ushort TivaReleaseVersion
        {
            // Release takes the full low 16 bits, so unlike major and minor it can exceed 255.
            get { return (ushort)(TivaFirmwareVersion & 0xFFFF); }
        }

        /// <summary>
        /// Gets or sets the major version for the DSP
        /// </summary>
        public byte DspMajorVersion
        {
            get { return (byte)((DspFirmwareVersion >> 24) & 0xFF); }
            // ORs the byte into its slot without clearing it, so the slot holds every bit set
            // since DspFirmwareVersion was last zeroed; setting 1 and then 2 reads back 3. The
            // mask keeps the result within the top byte.
            set { DspFirmwareVersion |= (uint)((value << 24) & 0xFF000000); }
        }

        /// <summary>
        /// Gets or sets the minor version for the DSP
        /// </summary>
        public byte DspMinorVersion
        {
            get { return (byte)((DspFirmwareVersion >> 16) & 0xFF); }
            set { DspFirmwareVersion |= (uint)((value << 16) & 0x00FF0000); }
        }

        /// <summary>
        /// Gets or sets the release version for the DSP
        /// </summary>
        public byte DspReleaseVersion
        {
            get { return (byte)((DspFirmwareVersion >> 8) & 0xFF); }
            // Same OR-only rule, for bits 8–15.
            set { DspFirmwareVersion |= (uint)((value << 08) & 0x0000FF00); }
        }

        /// <summary>
        /// Gets or sets the build number for the DSP
        /// </summary>
        public byte DspBuildNumber
        {
            get { return (byte)((DspFirmwareVersion >> 0) & 0xFF); }
            set { DspFirmwareVersion |= (uint)((value << 0) & 0x000000FF); }
        }

        /// <summary>
        /// Gets the major version for the Radio
        /// </summary>
        public byte RadioMajorVersion
        {
            // Shifting a uint right by 24 leaves only the top byte, so no mask is needed here,
            // unlike in the minor getter.
            get { return (byte)(RadioFirmwareVersion >> 24); }
        }

        /// <summary>
        /// Gets the minor version for the Radio
        /// </summary>
        public byte RadioMinorVersion
        {
            get { return (byte)((RadioFirmwareVersion >> 16) & 0xFF); }
        }

        /// <summary>
        /// Gets the release version for the Radio
        /// </summary>
        public ushort RadioReleaseVersion
        {
            get { return (ushort)(RadioFirmwareVersion & 0xFFFF); }
        }

        /// <summary>
        /// Gets or sets the major version for the FPGA
        /// </summary>
        public byte FpgaMajorVersion
        {
            get { return (byte)((FpgaFirmwareVersion >> 24) & 0xFF); }
            // Same OR-only rule as the Dsp setters, so FpgaFirmwareVersion must be zeroed, as
            // FpgaVersion's setter does, before the parts are assigned one by one.
            set { FpgaFirmwareVersion |= (uint)((value << 24) & 0xFF000000); }
        }

        /// <summary>
        /// Gets or sets the minor version for the FPGA
        /// </summary>
        public byte FpgaMinorVersion
        {
            get { return (byte)((FpgaFirmwareVersion >> 16) & 0xFF); }
            set { FpgaFirmwareVersion |= (uint)((value << 16) & 0x00FF0000); }
        }

        /// <summary>
        /// Gets or sets the release version for the FPGA
        /// </summary>
        public byte FpgaReleaseVersion
        {
            get { return (byte)((FpgaFirmwareVersion >> 8) & 0xFF); }
            set { FpgaFirmwareVersion |= (uint)((value << 08) & 0x0000FF00); }
        }

        /// <summary>
        /// Gets or sets the build number for the FPGA
        /// </summary>
        public byte FpgaBuildNumber
        {
            get { return (byte)((FpgaFirmwareVersion >> 0) & 0xFF); }
            set { FpgaFirmwareVersion |= (uint)((value << 0) & 0x000000FF); }
        }

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GchVersionData() { }

        public int TivaVersionCompareTo(GchVersionData verData)
        {
            // Compares this Tiva version with another instance's; verData must not be null.
            return TivaVersionCompareTo(verData.TivaMajorVersion, verData.TivaMinorVersion, verData.TivaReleaseVersion, verData.TivaBuildNumber);
        }

        public int TivaVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion, uint buildNumber)
        {
            int compVal = this.TivaMajorVersion.CompareTo(majorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.TivaMinorVersion.CompareTo(minorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.TivaReleaseVersion.CompareTo(releaseVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.TivaBuildNumber.CompareTo(buildNumber);

            return compVal;
        }

        public int DspVersionCompareTo(GchVersionData verData)
        {
            return DspVersionCompareTo(verData.DspMajorVersion, verData.DspMinorVersion, verData.DspReleaseVersion, verData.DspBuildNumber);
        }

        /// <summary>
        /// Same ordering over the four Dsp bytes; the result is 0 only when all four are equal.
        /// </summary>
        public int DspVersionCompareTo(byte majorVersion, byte minorVersion, byte releaseVersion, byte buildNumber)
        {
            int compVal = this.DspMajorVersion.CompareTo(majorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.DspMinorVersion.CompareTo(minorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.DspReleaseVersion.CompareTo(releaseVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.DspBuildNumber.CompareTo(buildNumber);

            return compVal;
        }

        public int RadioVersionCompareTo(GchVersionData verData)
        {
            return RadioVersionCompareTo(verData.RadioMajorVersion, verData.RadioMinorVersion, verData.RadioReleaseVersion);
        }

        /// <summary>
        /// The Radio comparison stops at release because Radio has no build number; 1.2.3 against
        /// 1.2.3 gives 0.
        /// </summary>
        public int RadioVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion)
        {
            int compVal = this.RadioMajorVersion.CompareTo(majorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.RadioMinorVersion.CompareTo(minorVersion);
            if (compVal != 0)
            {
                return compVal;
            }
            compVal = this.RadioReleaseVersion.CompareTo(releaseVersion);

            return compVal;
        }

        public int FpgaVersionCompareTo(GchVersionData verData)
        {
            return FpgaVersionCompareTo(verData.FpgaMajorVersion, verData.FpgaMinorVersion, verData.FpgaReleaseVersion, verData.FpgaBuildNumber);
        }

        public int FpgaVersionCompareTo(byte majorVersion, byte minorVersion, byte releaseVersion, byte buildNumber)
        {
            int compVal = this.FpgaMajorVersion.CompareTo(majorVersion);
            if (compVal != 0)
            {
                return compVal;
            }

            compVal = this.FpgaMinorVersion.CompareTo(minorVersion);
            if (compVal != 0)
            {
                return compVal;
            }

            compVal = this.FpgaReleaseVersion.CompareTo(releaseVersion);
            if (compVal != 0)
            {
                return compVal;
            }

            compVal = this.FpgaBuildNumber.CompareTo(buildNumber);

            return compVal;
        }
    }
}
