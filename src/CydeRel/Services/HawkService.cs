using System.Threading.Tasks;
using CydeRel.Services;
using IOPath = System.IO.Path;
using Debug = UnityEngine.Debug;

namespace CydeRel.Services
{
    /// <summary>
    /// Request body for both starting and fetching a calibration, sent as JSON.
    /// </summary>
    internal class CalibrationInfo
    {
        public string Token { get; set; }
        public CameraCalibrationNet.Calibration.WandSampleFile CalibrationWand { get; set; }
    }

    /// <summary>
    /// Response object for the start calibration call.  
    /// </summary>
    public class CalibrationRequestResult 
    {
        /// <summary>
        /// Id returned when a calibration is started. Pass it to GetCalibration(string) to poll its
        /// status.
        /// </summary>
        public string CalibrationId { get; set; }
        public CalibrationResult CalibrationResult { get; set; }
    }

    /// <summary>
    /// The calibration height result response from the hwak 
    /// service.  Has the simple height in mm and human readable. 
    /// </summary>
    public class CalibrationHeightResult
    {
        public double? HeightMM { get; set; }
        public string Error { get; set; }
        public string HeightFriendly { get; set; }
    }

    /// <summary> 
    /// Response object for the status of calibrating the camera bay. 
    /// Will include file information and status.  
    /// </summary>  
    public class CalibrationResult
    {
        public string Status { get; set; }

        /// <summary>
        /// The calibration file data including the modeler files and wand samples 
        /// </summary>
        public string File { get; set; }
    }

    internal class HawkService : BaseApiService
    {
        public HawkService(IHttpServiceConfiguration configuration) : base(configuration) {}

        /// <summary>
        /// Posts the wand data and returns the calibration result from that same call.
        /// </summary>
        public async Task<CalibrationResult> GetCalibration(CalibrationInfo info)
        {
            return await Post<CalibrationResult>("api/v1/Hawk", info);
        }

        public async Task<uint> Ping()
        {
            return await Get<uint>("api/v1/Hawk/ping");
        }

        /// <summary>
        /// Starts a calibration. Poll afterwards with the returned CalibrationId.
        /// </summary>
        public async Task<CalibrationRequestResult> StartCalibration(CalibrationInfo info)
        {
            return await Post<CalibrationRequestResult>("api/v1/Hawk/request-calibration", info);
        }

        public async Task<CalibrationResult> GetCalibration(string calibrationId)
        {
            // The id is appended to the query as is, so it must already be URL-safe.
            return await Get<CalibrationResult>("api/v1/Hawk?calibrationId=" + calibrationId);
        }

        public async Task<CalibrationHeightResult> GetMostRecentSuccessfulCalibrationHeight(string modelNumber, string deviceSerial)
        {
            // modelNumber and deviceSerial are inserted as is and must already be URL-safe.
            return await Get<CalibrationHeightResult>($"api/v1/Hawk/request-calibration-mm?ModelNumber={modelNumber}&DeviceSerial={deviceSerial}");
        }
    }
}
