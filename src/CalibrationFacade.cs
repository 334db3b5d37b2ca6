using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;
using CydeRel;
using DeviceNet.Devices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's one entry to the calibration system. Creates the device manager and the
/// calibration system, passes the scene's calls on to them, and keeps the zones, the wand, the
/// calibration points and the device buttons that show their state.
/// </summary>
public class CalibrationFacade : MonoBehaviour
{
    /// <summary>
    /// World millimetres become scene units (metres). Zones lie on the floor plane the zone models
    /// project onto.
    /// </summary>
    private const float UnitsPerMillimeter = 0.001f;
    private const double FloorHeightMillimeters = -2900;
    private const int LoadedSampleSetsPerFrame = 20;

    [Header("Device discovery: where the find message goes")]
    [SerializeField] private string deviceFindAddress = "255.255.255.255";

    [Header("Zones")]
    [SerializeField] private InboardCalibrationZoneComponent inboardZonePrefab;
    [SerializeField] private OutboardCalibrationZoneComponent outboardZonePrefab;
    [SerializeField] private Transform zoneParent;

    [Header("Wand and samples")]
    [SerializeField] private GameObject wand;
    [SerializeField] private CalibrationPointComponent calibrationPointPrefab;
    [SerializeField] private CalibrationPointRayComponent calibrationPointRayPrefab;
    [SerializeField] private Transform calibrationPointParent;

    [Header("Device list")]
    [SerializeField] private Button deviceButtonPrefab;
    [SerializeField] private Transform deviceButtonParent;

    private Locator locator;
    private DeviceManager deviceManager;
    private CalibrationSystem calibrationSystem;

    private readonly List<CalibrationZoneComponent> inboardZones = new List<CalibrationZoneComponent>();
    private readonly List<CalibrationZoneComponent> outboardZones = new List<CalibrationZoneComponent>();
    private readonly List<GameObject> calibrationPoints = new List<GameObject>();
    private readonly List<Button> deviceButtons = new List<Button>();

    private int completedHittingAreaSubzones;
    private int completedRoomSubzones;
    private bool isHittingAreaVisible;
    private bool isRoomAreaVisible;
    private bool isLoadingCalibration;

    internal CalibrationSystem GetCalibrationSystem => calibrationSystem;

    public bool GetIsHittingAreaMapped => inboardZones.Count > 0 && completedHittingAreaSubzones >= inboardZones.Count;

    public bool GetIsRoomMapped => outboardZones.Count > 0 && completedRoomSubzones >= outboardZones.Count;

    private void Awake()
    {
        locator = FindObjectOfType<Locator>();
        deviceManager = new DeviceManager(new NetDeviceFinder(IPAddress.Parse(deviceFindAddress), new IPEndPoint(IPAddress.Any, 0)));
        calibrationSystem = new CalibrationSystem(deviceManager, locator);
    }

    /// <summary>
    /// Drops the device connections with the scene, so no channel keeps reading from a device,
    /// including devices that a later refresh no longer lists.
    /// </summary>
    private void OnDestroy()
    {
        calibrationSystem?.ResetDeviceManager();
        deviceManager?.Dispose();
    }

    public Task<bool> PerformInitialInternetCheck() => calibrationSystem.PerformInitialInternetCheck();

    public void Refresh() => calibrationSystem.RefreshDevicesCommand();

    public void ConnectToDevice() => calibrationSystem.ConnectToDeviceCommand();

    public void StartCalibration() => calibrationSystem.StartCalibrationCommand();

    public void StopCalibration() => calibrationSystem.StopCalibrationCommand();

    public void SetDeviceInfo() => calibrationSystem.SetDeviceInfoToWandFileCommand();

    public void SaveCalibration() => calibrationSystem.SaveCalibrationFile();

    public void LoadCalibration() => calibrationSystem.LoadCalibrationFile();

    public void DeleteCalibration() => calibrationSystem.DeleteCurrentCalibrationFile();

    public void ResetCalibrationProcess() => calibrationSystem.ResetCalibrationProcess();

    /// <summary>
    /// The set center line button.
    /// </summary>
    public void SetCenterLine() => calibrationSystem.ProcZeroAziWandCommand();

    /// <summary>
    /// The set ground plane button.
    /// </summary>
    public void SetGroundPlane() => calibrationSystem.ProcOrthoWandCommand();

    /// <summary>
    /// The calibrate button.
    /// </summary>
    public void FinishCalibration() => calibrationSystem.FinishCalibrationCommand();

    /// <summary>
    /// Selects a device, from its button or from a reconnect attempt, and tells the controller
    /// that the selection was answered.
    /// </summary>
    public void SetSelectedDevice(string deviceSerial)
    {
        calibrationSystem.SetDeviceCommand(deviceSerial);
        locator.GetCalibrationController().TriggerConnectionBool();
    }

    /// <summary>
    /// The serial of the selected device while it is connected, else an empty string.
    /// </summary>
    public string GetSelectedDevice()
    {
        var device = calibrationSystem.GetSelectedDevice;
        return device != null && device.Tcp.IsConnected ? device.DeviceInfo.SerialNumber : string.Empty;
    }

    /// <summary>
    /// One button per device of the last refresh, labelled with its model and serial; a click
    /// selects that device.
    /// </summary>
    public void DisplayDevices()
    {
        ClearDeviceButtons();
        var serials = calibrationSystem.GetDeviceSerials();
        var models = calibrationSystem.GetDeviceModels();
        for (int i = 0; i < serials.Count; i++)
        {
            var serial = serials[i];
            var button = Instantiate(deviceButtonPrefab, deviceButtonParent);
            button.gameObject.name = "Device" + serial;
            button.GetComponentInChildren<Text>().text = $"{models[i]} {serial}";
            button.onClick.AddListener(() => CalibrationMediator.TriggerOnSetSelectedDevice(serial));
            button.gameObject.SetActive(true);
            deviceButtons.Add(button);
        }
    }

    /// <summary>
    /// Clears the device list and drops the device connections, ready for the next device.
    /// </summary>
    public void ResetDisplayDevices()
    {
        ClearDeviceButtons();
        calibrationSystem.ResetDeviceManager();
    }

    private void ClearDeviceButtons()
    {
        foreach (var button in deviceButtons)
            Destroy(button.gameObject);
        deviceButtons.Clear();
    }

    public void ActivateWand(bool isActive) => wand.SetActive(isActive);

    public void ResetWand() => wand.transform.position = Vector3.zero;

    /// <summary>
    /// Moves the wand to the tip of the current sample set.
    /// </summary>
    public void UpdateWandPosition()
    {
        var sampleSet = calibrationSystem.CalibrationDataModel.GetCurrentWandSampleSet;
        if (sampleSet != null && sampleSet.WorldPoints.Count > 0)
            wand.transform.position = ToSceneUnits(sampleSet.WorldPoints[0]);
    }

    /// <summary>
    /// Marks where the wand is with a calibration point and casts a ray probe from there onto the
    /// zones below.
    /// </summary>
    public void GenerateCalibrationFromASample(bool isInbound, bool isOutbound)
    {
        var position = wand.transform.position;
        var point = Instantiate(calibrationPointPrefab, position, Quaternion.identity, calibrationPointParent);
        point.calibrationPointType = isInbound ? CalibrationPointComponent.CalibrationPointType.Inboard : CalibrationPointComponent.CalibrationPointType.Outboard;
        point.InitializePooledObject(true);
        calibrationPoints.Add(point.gameObject);
        Instantiate(calibrationPointRayPrefab, position, Quaternion.identity);
    }

    public void SetHittingAreaZoneVisibilty(bool isVisible)
    {
        isHittingAreaVisible = isVisible;
        foreach (var zone in inboardZones)
            zone.gameObject.SetActive(isVisible);
    }

    public void SetRoomZoneAreaVisibilty(bool isVisible)
    {
        isRoomAreaVisible = isVisible;
        foreach (var zone in outboardZones)
            zone.gameObject.SetActive(isVisible);
    }

    /// <summary>
    /// Builds the selected device's zones from the calibration system's zone data models: the
    /// two inboard cameras' projected sub zones, then the outboard grid on the floor.
    /// </summary>
    public void InitializeZones()
    {
        var device = calibrationSystem.GetSelectedDevice;
        if (device == null)
            return;

        calibrationSystem.InitializeZoneDataModels();
        foreach (var model in new[] { calibrationSystem.InboardZoneDataModelLeft, calibrationSystem.InboardZoneDataModelRight })
            foreach (var polygon in model.InboardSubZonePolygons)
            {
                var subZone = ZoneProcessor.GetSubZonePolygon(ToArray(polygon.TopLeftWorldPositionMillimeters), ToArray(polygon.BottomRightWorldPositionMillimeters),
                    ToArray(polygon.TopRightWorldPositionMillimeters), ToArray(polygon.BottomLeftWorldPositionMillimeters));
                inboardZones.Add(CreateZone(inboardZonePrefab, device.IsFalcon, isHittingAreaVisible, subZone.TopLeftWorldPositionMillimeters,
                    subZone.TopRightWorldPositionMillimeters, subZone.BottomRightWorldPositionMillimeters, subZone.BottomLeftWorldPositionMillimeters));
            }

        var floor = (float)FloorHeightMillimeters;
        foreach (var outboardSubZone in calibrationSystem.OutboardZoneDataModel.GetOutboardSubZones)
        {
            // Sub zone points are (X, Z) on the floor.
            var subZone = ZoneProcessor.GetSubZone(outboardSubZone.WidthMillimeter, outboardSubZone.HeightMillimeter,
                outboardSubZone.StartPositionMillimeter.X, outboardSubZone.StartPositionMillimeter.Y,
                outboardSubZone.EndPositionMillimeter.X, outboardSubZone.EndPositionMillimeter.Y);
            var start = subZone.StartPositionMillimeter;
            var end = subZone.EndPositionMillimeter;
            outboardZones.Add(CreateZone(outboardZonePrefab, device.IsFalcon, isRoomAreaVisible, new Vector3(start.x, floor, start.y),
                new Vector3(end.x, floor, start.y), new Vector3(end.x, floor, end.y), new Vector3(start.x, floor, end.y)));
        }
    }

    /// <summary>
    /// The zone is created active so that its Awake sets its thresholds before it is initialized.
    /// </summary>
    private CalibrationZoneComponent CreateZone(CalibrationZoneComponent prefab, bool isFalcon, bool isVisible, params Vector3[] cornersMillimeters)
    {
        var zone = Instantiate(prefab, zoneParent);
        zone.gameObject.name = $"{prefab.gameObject.name}{inboardZones.Count + outboardZones.Count}";
        var mesh = new Mesh
        {
            vertices = cornersMillimeters.Select(corner => corner * UnitsPerMillimeter).ToArray(),
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
        zone.GetComponent<MeshFilter>().mesh = mesh;
        zone.GetComponent<MeshCollider>().sharedMesh = mesh;
        zone.IsFalcon = isFalcon;
        zone.InitializePooledObject(isVisible);
        return zone;
    }

    public void ResetZones()
    {
        foreach (var zone in inboardZones.Concat(outboardZones))
            Destroy(zone.gameObject);
        foreach (var point in calibrationPoints)
            Destroy(point);
        inboardZones.Clear();
        outboardZones.Clear();
        calibrationPoints.Clear();
        completedHittingAreaSubzones = 0;
        completedRoomSubzones = 0;
    }

    public void HandleHittingAreaSubzoneCompleted()
    {
        completedHittingAreaSubzones++;
        if (!isLoadingCalibration && completedHittingAreaSubzones == inboardZones.Count)
        {
            if (GetIsRoomMapped)
                CalibrationMediator.TriggerOnHittingAndRoomAreaCompleted();
            else
                CalibrationMediator.TriggerOnHittingAreaCompleted();
        }
    }

    public void HandleRoomSubzoneCompleted()
    {
        completedRoomSubzones++;
        if (!isLoadingCalibration && completedRoomSubzones == outboardZones.Count)
        {
            if (GetIsHittingAreaMapped)
                CalibrationMediator.TriggerOnHittingAndRoomAreaCompleted();
            else
                CalibrationMediator.TriggerOnRoomAreaCompleted();
        }
    }

    public void HandleCenterLineSet() => LogProcessor.Log(nameof(CalibrationFacade), "Center line set", true);

    public void HandleGroundPlaneSet() => LogProcessor.Log(nameof(CalibrationFacade), "Ground plane set", true);

    /// <summary>
    /// Replays the loaded sample file into the zones as if its sets had just arrived, with both
    /// areas shown for the replay, then raises the events for the areas it completed.
    /// </summary>
    public IEnumerator LoadCalibrationPositions()
    {
        isLoadingCalibration = true;
        bool hittingAreaVisible = isHittingAreaVisible;
        bool roomAreaVisible = isRoomAreaVisible;
        SetHittingAreaZoneVisibilty(true);
        SetRoomZoneAreaVisibilty(true);

        // A copy, not an enumeration: the device handler adds live sets to the same list meanwhile.
        WandSampleSet[] sampleSets;
        lock (calibrationSystem.CalibrationDataModel.GetWandSampleSets)
            sampleSets = calibrationSystem.CalibrationDataModel.GetWandSampleSets.ToArray();
        int replayed = 0;
        foreach (var sampleSet in sampleSets)
        {
            var cameras = sampleSet.Samples.Select(sample => (int)sample.CameraID).ToList();
            bool isOutbound = cameras.Contains((int)OutboardCameraID.LeftOutboardCameraID) && cameras.Contains((int)OutboardCameraID.RightOutboardCameraID);
            bool isInbound = (cameras.Contains((int)OutboardCameraID.RightOutboardCameraID) && cameras.Contains((int)InboardCameraID.RightInboardCameraID))
                || (cameras.Contains((int)OutboardCameraID.LeftOutboardCameraID) && cameras.Contains((int)InboardCameraID.LeftInboardCameraID));
            if (sampleSet.WorldPoints.Count == 0 || !(isInbound || isOutbound))
                continue;

            calibrationSystem.CalibrationDataModel.SetCurrentWandSampleSet(sampleSet);
            CalibrationMediator.TriggerOnNetworkWandSampleMessage();
            GenerateCalibrationFromASample(isInbound, isOutbound);
            if (++replayed % LoadedSampleSetsPerFrame == 0)
                yield return null;
        }

        SetHittingAreaZoneVisibilty(hittingAreaVisible);
        SetRoomZoneAreaVisibilty(roomAreaVisible);
        isLoadingCalibration = false;
        locator.GetCalibrationController().SetIsLoading(false);
        LogProcessor.Log(nameof(CalibrationFacade), $"Replayed {replayed} sample sets: hitting area mapped {GetIsHittingAreaMapped}, room mapped {GetIsRoomMapped}", true);

        if (GetIsHittingAreaMapped && GetIsRoomMapped)
            CalibrationMediator.TriggerOnHittingAndRoomAreaCompleted();
        else if (GetIsHittingAreaMapped)
            CalibrationMediator.TriggerOnHittingAreaCompleted();
    }

    private static Vector3 ToSceneUnits(Vector3D point) =>
        new Vector3((float)point.X, (float)point.Y, (float)point.Z) * UnitsPerMillimeter;

    private static double[] ToArray(Vector3D point) => new[] { point.X, point.Y, point.Z };
}
