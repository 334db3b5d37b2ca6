using DeviceNet.Data.Gch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CameraCalibrationNet.Calibration;
using Newtonsoft.Json.Converters;

namespace CydeRel.Services
{
}
