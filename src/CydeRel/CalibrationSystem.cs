/*
 * Runs a device calibration session: it finds connected GCHawk devices, lets the user pick one,
 * streams wand samples from it over TCP into the data model's WandSampleFile, and checks the
 * center-line and ground-plane wand captures. At the end it uploads the samples to the server,
 * sends the returned calibration file to the device and reports the installed height. Most device
 * work continues on background threads, so most UI updates are posted through
 * UnityMainThreadDispatcher to CalibrationMediator or to the calibration controller taken from the
 * Locator. Three AutoResetEvents act as try-locks; startCalEvent is shared by the start,
 * zero-azimuth, orthogonal and finish commands, and after a successful start only the device's
 * CalibrationFinished message releases it. The expected order is RefreshDevicesCommand,
 * SetDeviceCommand, StartCalibrationCommand, the two wand captures, then FinishCalibrationCommand,
 * with selectedDevice and the wand sample file as the shared state.
 */
using System;
using System.Threading;
using System.Reactive.Disposables;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using CommonNet.Math;
using DeviceNet.Data.Gch;
using UnityEngine;
using Application = UnityEngine.Application;
using System.Threading.Tasks;
using DeviceNet.Devices;
using CameraCalibrationNet.Calibration;
using Debug = UnityEngine.Debug;
using CydeRel.Services;
using System.Net.Http;
using System.IO;
using DeviceNet.Channels.Net;
using System.Reactive.Concurrency;
using DeviceNet.Messaging;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.ComponentModel.Design;
using Newtonsoft.Json;
using static CydeRel.CalibrationSystem;

namespace CydeRel
{
	internal class CalibrationSystem
	{
		// we can get these from Application
		private readonly string applicationVersion;
		/// <summary>
		/// Both are read once in the constructor; the copies are used later from background
		/// continuations when the wand file's Notes are built.
		/// </summary>
		private readonly string applicationProductName;

		// device manager to find the devices
		private readonly DeviceManager deviceManager;

		// error string to display on server sample upload fail
		private string uploadServerSamplesFailureException;

		// devices (ethernet) -> models (product ids) -> serials (device info)
		private readonly ObservableCollection<GCHawk> devices = new ObservableCollection<GCHawk>();

		// calibration tcp config tcp subscription test
		private IDisposable tcpSubscription;

		// counters for each type of sample
		private int outboardSampleCount = 0;
		/// <summary>
		/// These are bumped by HandleWandSampleDataMessage for each incoming set that has the
		/// required camera pair; one set can bump more than one counter.
		/// </summary>
		private int leftInboardSampleCount = 0;
		private int rightInboardSampleCount = 0;

		// Used to throttle commands
		private readonly AutoResetEvent refreshDevicesEvent = new AutoResetEvent(initialState: true);
		/// <summary>
		/// Each event starts signalled, and callers use WaitOne(0) as a non-blocking try-acquire:
		/// the first caller takes the event and any later caller returns at once until Set is
		/// called again.
		/// </summary>
		private readonly AutoResetEvent connectDeviceEvent = new AutoResetEvent(initialState: true);
		/// <summary>
		/// Shared by StartCalibrationCommand, ProcZeroAziWandCommand, ProcOrthoWandCommand and
		/// FinishCalibrationCommand, so at most one of them does work at a time;
		/// HandleCalibrationFinishedMessage also sets it.
		/// </summary>
		private readonly AutoResetEvent startCalEvent = new AutoResetEvent(initialState: true);

		// currently selected GCHawk information
		private GCHawk selectedDevice;

		//Constants used in calibration checks
		private const double MinDeviceHeightMM = 2743.2;
		/// <summary>
		/// Together with MinDeviceHeightMM this gives the accepted height range in millimetres; a
		/// reported height outside it only raises a warning popup in HandleHeightResponse and does
		/// not fail the calibration.
		/// </summary>
		private const double MaxDeviceHeightMM = 3302;
		/// <summary>
		/// Devices whose Tiva firmware compares equal to or above this version are recorded as true
		/// in falconFirmwareDict during a refresh.
		/// </summary>
		private GchVersionData FalconMinVersion = new GchVersionData() { TivaVersion = "1.7.0.0" };
		/// <summary>
		/// Maps serial number to whether that device met FalconMinVersion; it is cleared and
		/// rebuilt on every refresh, and SetDeviceCommand reads it for the chosen serial.
		/// </summary>
		private Dictionary<string, bool> falconFirmwareDict = new Dictionary<string, bool>();
		/// <summary>
		/// Compared case-insensitively with the server's calibration status to decide whether an
		/// upload attempt succeeded.
		/// </summary>
		private const string CompletedStatus = "Completed";
		private const string CalibrationToken = "calibration";
		// The orientaion tests determine whether a wand is orthogonal or aligned with the forward direction
		// i.e. orthogonal wands should be perpendicular to the forward direction

		private UnityEngine.Vector3 CenterLineWandTargetWorldPoint = new Vector3(-750, 0, 0);
		/// <summary>
		/// Target for the first world point of the orthogonal wand;
		/// HandleWandOrthogonalPositionCorrection accepts Z within -700..-300 and X within
		/// -1450..-1050 given the padding of 200.
		/// </summary>
		private Vector3 GroundPlaneWandTargetWorldPoint = new Vector3(-1250, 0, -500);

		/// <summary>
		/// Maximum angle, in degrees, used both by the Falcon rotation check and by
		/// IsLineInAcceptableRange for the zero-azimuth capture.
		/// </summary>
		private const int SetCenterLineDegreeLimit = 20;
		private const int SetGroundPlaneDegreeLimit = 20;

		//time to wait between refresh checks
		private const int CheckDeviceListDelayMsec = 1000;

		/// <summary>
		/// Half-width of the accepted box around CenterLineWandTargetWorldPoint: with target (-750,
		/// 0, 0) the wand's first point passes when Z is within -200..200 and X within -950..-550.
		/// </summary>
		private const int CenterLineWandPadding = 200;
		private const int GroundPlaneWandPadding = 200;

		/// <summary>
		/// Set by SetDeviceCommand and used to name the device to reconnect to; it can be non-empty
		/// while selectedDevice is still null.
		/// </summary>
		public string CurrentDeviceSerial { get; private set; } = string.Empty;

		//add a reference to locator to get information down the call chain
		private readonly Locator locator;

		// initializing to set it once
		public CalibrationSystem(DeviceManager devManager, Locator locator)
		{
			// The Unity Application values are read here rather than later because the methods
			// that use them run after awaits that may resume off the main thread.
			this.locator = locator;
			deviceManager = devManager;
			applicationVersion = Application.version;
			applicationProductName = Application.productName;
			CalibrationDataModel = new CalibrationDataModel();
			CalibrationDataModel.SetWandSampleFile(new WandSampleFile());
			// Quitting the application stops any calibration in progress and disconnects every
			// listed device through HandleAppQuit.
			UnityEngine.Application.quitting += HandleAppQuit;
		}

		// derived data model
		public OutboardZoneDataModel OutboardZoneDataModel { get; private set; }

		// derived data model
		public InboardZoneDataModel InboardZoneDataModelLeft { get; private set; }

		// derived data model
		public InboardZoneDataModel InboardZoneDataModelRight { get; private set; }

		// calibration data model
		public CalibrationDataModel CalibrationDataModel { get; private set; }

		// easy acces to the device
		public GCHawk GetSelectedDevice
		{
			// Null until SetDeviceCommand finds a matching connected device, and reset to null by
			// ResetCalibrationProcess and ResetDeviceManager.
			get
			{
				return selectedDevice;
			}
		}

		// Gets a list of which device serials are available
		public List<string> GetDeviceSerials()
		{
			// Built in the same order as the devices collection, so index i here matches index i
			// in GetDeviceModels.
			List<string> serials = new List<string>();
			foreach (GCHawk device in devices)
			{
				serials.Add(device.DeviceInfo.SerialNumber);
			}
			return serials;
		}

		// Gets a list of which device models are available
		public List<string> GetDeviceModels()
		{
			// Product types are taken from each device's DeviceInfo and turned into text with
			// ToString.
			List<string> models = new List<string>();
			foreach (GCHawk device in devices)
			{
				models.Add(device.DeviceInfo.GetDeviceProductType().ToString());
			}
			return models;
		}


		/// <summary>
		/// Async void, so callers cannot await it; the UI learns the result only through the
		/// display-devices trigger posted in the finally block.
		/// </summary>
		public async void RefreshDevicesCommand()
		{
			// on first instance, will be set, subsequent clicks will NOT process while still processing
			if (!refreshDevicesEvent.WaitOne(0)) return;

			// catch all 
			try
			{
				// clear the list of devices
				devices.Clear();

				// CheckDeviceList refreshes the manager twice with a pause after each, so this
				// takes about two seconds before deviceManager.Devices is read.
				await CheckDeviceList();
				// Cleared only after the wait so the firmware map is rebuilt from the same device
				// list that is about to be scanned.
				falconFirmwareDict.Clear();
				// Each device gets its own try block, so one failing device is logged and skipped
				// without stopping the others.
				foreach (IDevice dev in deviceManager.Devices)
				{
					// device loop catch
					try
					{
						// The pattern also binds the device as a GCHawk for the version query and
						// the list insert below.
						if (!(dev is GCHawk device))
						{
							LogProcessor.Log(1, "CalibrationSystem", $"Cannot add {dev} because: is not a GCHawk");
							continue;
						}

						// new filter verifying if the device has Tcp connected
						if (!dev.Tcp.IsConnected)
						{
							// Devices without a TCP connection are left out because every later
							// step talks to the device over TCP.
							LogProcessor.Log(1, "CalibrationSystem", $"Cannot add {dev} because: TCP not connected");
							continue;
						}

						// ConfigureAwait(false) lets the rest of the loop continue on a pool
						// thread, which is why the final UI refresh is posted through the
						// dispatcher.
						GchVersionData deviceVersionData = await device.Tcp.GetVersionData().ConfigureAwait(false);
						if (deviceVersionData.TivaVersionCompareTo(FalconMinVersion) >= 0)
						{
							// Dictionary.Add throws on a serial seen twice in one refresh; the
							// per-device catch then logs it and that device is not added to the
							// list.
							falconFirmwareDict.Add(device.DeviceInfo.SerialNumber, true);
						}
						else
						{
							falconFirmwareDict.Add(device.DeviceInfo.SerialNumber, false);
						}
						// This comparison only writes a log line; the device is still added below
						// whatever the result.
						if (deviceVersionData.TivaVersionCompareTo(CalibrationDataModel.TargetVersion) < 0)
						{
							LogProcessor.Log(1, "CalibrationSystem", $"Cannot add {dev} because: does not match Firmware Version");
						}
						devices.Add(device);
						LogProcessor.Log(1, "CalibrationSystem", $"Adding Device to List: {device} {device.DeviceInfo.SerialNumber}");
					}
					catch (Exception e)
					{
						// An exception here only drops the current device from the list; the loop
						// moves on.
						Debug.Log(e + "Error in refresh devices loop.");
					}
				}
			}
			catch (Exception e)
			{
				// Reached when clearing the collection or waiting for the device list fails; the
				// finally block still releases the event and redraws.
				Debug.Log(e + "An error occurred during refresh devices.");
			}
			finally
			{
				// The refresh that took the event always releases it, even on an exception, so the
				// refresh button can be used again. The device list is redrawn on the main thread.
				refreshDevicesEvent.Set();
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnDisplayDevices());
			}
		}

		/// <summary>
		/// Does nothing when the same serial is chosen again, so repeating a selection never
		/// re-queries the devices.
		/// </summary>
		public void SetDeviceCommand(string deviceSerial)
		{
			if (deviceSerial != CurrentDeviceSerial)
			{
				// The serial is stored before the gate is tried, so a call that finds
				// connectDeviceEvent taken still records the new serial but leaves selectedDevice
				// unchanged.
				CurrentDeviceSerial = deviceSerial;
				try
				{
					// Returning here still passes through the finally block, which sets the event
					// even though this call did not take it.
					if (!connectDeviceEvent.WaitOne(0))
						return;

					foreach (IDevice device in deviceManager.Devices)
					{
						try
						{
							// Skips anything that is not a connected GCHawk with the chosen
							// serial; the first match wins because of the break.
							if (device is not GCHawk hawkDevice || !hawkDevice.Tcp.IsConnected ||
								hawkDevice.DeviceInfo.SerialNumber != CurrentDeviceSerial) continue;

							selectedDevice = hawkDevice;
							// Reads the firmware flag stored by RefreshDevicesCommand, so a
							// refresh has to have run for this serial before it can be selected.
							locator.GetCalibrationController().SetAsPotentialDevice(!selectedDevice.IsFalcon, falconFirmwareDict[deviceSerial]);
							break;
						}
						catch (Exception e)
						{
							Debug.Log(e + "Error in device connection loop.");
						}
					}
				}
				catch (Exception e)
				{
					Debug.Log(e + "An error occurred during device connection.");
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
				}
				finally
				{
					connectDeviceEvent.Set();
				}
			}
		}

		/// <summary>
		/// Only reports to the UI; no TCP work happens here, and success needs both a stored serial
		/// and a found device.
		/// </summary>
		public void ConnectToDeviceCommand()
		{
			if (!string.IsNullOrEmpty(CurrentDeviceSerial) && selectedDevice != null)
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnDeviceConnect());
			else
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnFailedDeviceConnect());
		}

		/// <summary>
		/// After a successful send the start gate stays taken; it is released when the device sends
		/// CalibrationFinished, which keeps the capture and finish commands locked out during the
		/// wand capture.
		/// </summary>
		public async void StartCalibrationCommand()
		{
			// Set only in the catch block, so the gate is handed back here only when starting
			// failed.
			var releaseEvent = false;
			try
			{
				// on first instance, will be set, subsequent clicks will NOT process while still processing
				if (!startCalEvent.WaitOne(0)) return;
				// Copied so the whole method works on one device even if selectedDevice is changed
				// by another call meanwhile.
				var dev = selectedDevice;

				// SetDeviceInfoToWandFile is async void and is not awaited; its synchronous part
				// disposes the old TCP subscription before the new one is created below, while the
				// version query finishes later.
				SetDeviceInfoToWandFile(dev);

				// ref: https://stackoverflow.com/questions/14417263/what-does-nodelay-in-tcpclient-class-do
				dev.Tcp.Client.Client.NoDelay = true;

				// TcpReceiveHandler then receives every network message from this device; the
				// subscription lasts until SetDeviceInfoToWandFile disposes it.
				tcpSubscription = dev.Tcp.NetworkMessageObservable.SubscribeOn(NewThreadScheduler.Default).Subscribe(TcpReceiveHandler);

				// start measurement, we don't care about the reply here
				await dev.Tcp.StartCalibration();

				// Reached once the start request has been sent; the wand samples then arrive
				// through TcpReceiveHandler.
				LogProcessor.Log("CalibrationSystem", "Start wand capture command sent to device!", true);
			}
			catch (Exception e)
			{
				LogProcessor.Log("CalibrationSystem", "An error occured during start wand capture command: " + e.Message, true);
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
				// Without this the start gate would stay taken, since no CalibrationFinished
				// message will arrive after a failed start.
				releaseEvent = true;
			}
			finally
			{
				if (releaseEvent)
				{
					startCalEvent.Set();
				}
			}
		}

		/// <summary>
		/// Fills the wand file's device block for the current selection without starting a capture.
		/// </summary>
		public void SetDeviceInfoToWandFileCommand()
		{
			SetDeviceInfoToWandFile(selectedDevice);
		}

		/// <summary>
		/// Leaves the three zone models untouched when no device is selected, so they stay null
		/// until a device has been chosen.
		/// </summary>
		public void InitializeZoneDataModels()
		{
			if (selectedDevice != null)
			{
				// The IsFalcon flag picks between the Falcon and Hawk inboard camera constants
				// below and is also passed to each model.
				var falcon = selectedDevice.IsFalcon;
				OutboardZoneDataModel = new OutboardZoneDataModel(falcon);
				if (falcon)
				{
					InboardZoneDataModelLeft = new InboardZoneDataModel(CameraToWorldProcessor.Falcon.LeftInboard, falcon);
					InboardZoneDataModelRight = new InboardZoneDataModel(CameraToWorldProcessor.Falcon.RightInboard, falcon);
				}
				else
				{
					InboardZoneDataModelLeft = new InboardZoneDataModel(CameraToWorldProcessor.Hawk.LeftInboard, falcon);
					InboardZoneDataModelRight = new InboardZoneDataModel(CameraToWorldProcessor.Hawk.RightInboard, falcon);
				}
			}
		}

		/// <summary>
		/// Async void: it returns to the caller at the first await, after the connection check and
		/// the subscription dispose have run.
		/// </summary>
		public async void SetDeviceInfoToWandFile(GCHawk device)
		{
			// CheckDeviceConnection also tries a device reset and a manager refresh when the
			// device exists but is disconnected.
			if (!CheckDeviceConnection(device))
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
				locator.GetCalibrationController().HandleReconnectToDevice(CurrentDeviceSerial);
				LogProcessor.Log("CalibrationSystem", $"Failed to set WandSampleFile.DeviceInfo: {device} not connected");
				return;
			}
			// Disposed before the await so it runs synchronously inside the caller, ahead of any
			// new subscription the caller creates.
			tcpSubscription?.Dispose();
			// The firmware, DSP and FPGA versions written below come from this reply.
			GchVersionData versionData = await device.Tcp.GetVersionData();

			WandSampleFile wandSampleFile = CalibrationDataModel.GetWandSampleFile;
			// Identifies the producing application and the current Windows account inside the
			// saved sample file.
			wandSampleFile.Notes = $"AppName={applicationProductName},AppVer={applicationVersion},UserName={System.Security.Principal.WindowsIdentity.GetCurrent().Name}";
			wandSampleFile.DeviceInfo = new WandSampleFileDeviceInfo()
			{
				ModelNumber = device.DeviceInfo.ModelNumber,
				SerialNumber = device.DeviceInfo.SerialNumber,
				HWVersion = device.DeviceInfo.HWVersion,
				FirmwareVersion = versionData.TivaVersion,
				DspVersion = versionData.DspVersion,
				FpgaVersion = versionData.FpgaVersion
			};
			// These fixed geometry values are written into every sample file along with the device
			// info.
			wandSampleFile.OriginToClosestPoint = new Vector3D(-28.175, 28.2702, 0);
			wandSampleFile.WandPointSeparations = new List<double>() { 0, 99.9998, 350.012, 599.9988, 850.011 };
			LogProcessor.Log("CalibrationSystem", $"Setting WandSampleFile.DeviceInfo: {device}");
		}

		/// <summary>
		/// Takes no gate and does not release startCalEvent; it only asks the device to stop.
		/// </summary>
		public async void StopCalibrationCommand()
		{
			try
			{
				// On a lost connection the UI is told and the controller is asked to reconnect to
				// CurrentDeviceSerial instead of sending the stop.
				if (!CheckDeviceConnection(selectedDevice))
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
					locator.GetCalibrationController().HandleReconnectToDevice(CurrentDeviceSerial);
					return;
				}
				// Any exception from this call, such as a TCP failure, is caught below and shown
				// as a connection failure.
				await selectedDevice.Tcp.StopCalibration();

				LogProcessor.Log("Stop calibration command sent to device!");
			}
			catch (Exception e)
			{
				Debug.Log("An error occured while sending stop calibration command: " + e.Message);
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
			}
		}

		/// <summary>
		/// Captures the zero-azimuth (center-line) wand set from the device, checks it and reports
		/// the result to the UI; it shares startCalEvent, so it cannot run during a wand capture or
		/// another command.
		/// </summary>
		public async void ProcZeroAziWandCommand()
		{
			// Records whether this call took startCalEvent, so the finally block only sets the
			// event it owns.
			var tookEvent = false;
			try
			{
				// on first instance, will be set, subsequent clicks will NOT process while still processing
				if (startCalEvent.WaitOne(0))
					tookEvent = true;
				else
					return;

				// Existing sample data to evaluate
				var wandSampleFile = CalibrationDataModel.GetWandSampleFile;

				// If the device is no longer available (deviceManager.devices will be updated via checkdevicelist)
				// Raise the flag to reconnect to the device.
				if (!CheckDeviceConnection(selectedDevice))
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
					locator.GetCalibrationController().HandleReconnectToDevice(CurrentDeviceSerial);
					return;
				}

				// get the samples
				var messagePayloadResult = await selectedDevice.Tcp.SendReceiveAsync(new Message(GchMessageID.ProcessFloorWand, BitConverter.GetBytes((uint)WandSampleSetType.ZeroAzimuth)), GchMessageID.ProcessFloorWandResponse, timeout_ms: 10000).ConfigureAwait(false);
				// Overwritten by ProcessFloorWand through its out parameter; the initial value is
				// only there to satisfy definite assignment.
				var result = WandSampleProcessor.WandSampleResult.Success;
				// The set is stored in the wand file before it is checked, so a rejected capture
				// still replaces the previous zero-azimuth set.
				using (var ms = new MemoryStream(messagePayloadResult.Message.Payload))
				using (var br = new BinaryReader(ms))
					wandSampleFile.ZeroAzimuthSampleSet = WandSampleProcessor.ProcessFloorWand(br, out result);

				// Check and complain if we got the wrong image data
				// Ortho and Calibration wand should be capable of being A & D cams and didn't have any mouse based behavior for limiting bad reads
				if (!IsSampleUsingOutboardCameras(wandSampleFile.ZeroAzimuthSampleSet))
				{
					Debug.LogError("Azimuth sample is missing necessary camera samples.");
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToSetCenterLine));
					UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorCenterLine));
					return;
				}

				// begin falcon wand correction
				bool falconCorrectionOccurred = false;
				// The correction checks run only for Falcon devices whose firmware the controller
				// reports as updated; other devices go straight to the line check below.
				if (selectedDevice.IsFalcon && locator.GetCalibrationController().IsFalconFirmwareUpdated)
				{
					LogProcessor.Log("CalibrationSystem", $"Azimuth wand correction enabled with WorldPoints.", true);
					// HandleRotationCorrection reads points 0 and 3, so fewer than four world
					// points throws and the outer catch only logs it.
					var correctionPoints = wandSampleFile.ZeroAzimuthSampleSet.WorldPoints;
					// The rotation check runs first; the position check of the first point runs
					// only when the rotation is within limits, so at most one correction message
					// is shown.
					if (HandleRotationCorrection(correctionPoints, isTargettingForwardOrientation: true))
					{
						falconCorrectionOccurred = true;
					}
					else if (HandleWandAzimuthPositionCorrection(correctionPoints[0]))
					{
						falconCorrectionOccurred = true;
					}
				}
				else
				{
					LogProcessor.Log("CalibrationSystem", $"Azimuth wand correction disabled.", true);
				}
				// end falcon wand correction

				if (!falconCorrectionOccurred)
				{
					// handle no error case
					if (result == WandSampleProcessor.WandSampleResult.Success)
					{
						// log it
						LogProcessor.Log("CalibrationSystem", "Capturing zero azimuth wand succeeded!", true);

						// log sample set and sample counts
						LogProcessor.Log(1, "CalibrationSystem", $"Azimuth Sample Set: sample count = {wandSampleFile.ZeroAzimuthSampleSet.Samples.Count}");
						// log sample info
						var samplePointsString = GetSamplePointString(wandSampleFile.ZeroAzimuthSampleSet);
						// Level 2 logging of every point, built by GetSamplePointString.
						LogProcessor.Log(2, "CalibrationSystem", $"Whole Set: " + samplePointsString);

						// Needs exactly two samples and a tip-to-handle direction within 20
						// degrees of image up; see IsLineInAcceptableRange.
						if (IsLineInAcceptableRange(wandSampleFile.ZeroAzimuthSampleSet, true, SetCenterLineDegreeLimit))
						{
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.VerifiedCenterLine));
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnCenterLineSet());
						}
						else
						{
							LogProcessor.Log("CalibrationSystem", $"Azimuth wand capture not set properly! Code: {result} ({(uint)result})", true);
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToVerifyLine));
							UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorLineOutOfRange));
						}
					}
					else
					{
						// A non-success code from ProcessFloorWand is reported as a failed center
						// line, even when the outboard camera check passed.
						LogProcessor.Log("CalibrationSystem", $"An error occured during zero azimuth wand capture! Code: {result} ({(uint)result})", true);
						UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToSetCenterLine));
						UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorCenterLine));
					}
				}
			}
			catch (Exception e)
			{
				LogProcessor.Log("CalibrationSystem", "An error occured during Zero Azimuth command: " + e.Message, true);
			}
			finally
			{
				if (tookEvent)
				{
					startCalEvent.Set();
				}
			}
		}

		/// <summary>
		/// Same flow as ProcZeroAziWandCommand but for the orthogonal (ground-plane) set, checked
		/// against the right axis and the ground-plane target and messages.
		/// </summary>
		public async void ProcOrthoWandCommand()
		{
			// Records whether this call took startCalEvent, so only the owner sets it again in the
			// finally block.
			var tookEvent = false;
			try
			{
				// on first instance, will be set, subsequent clicks will NOT process while still processing
				if (startCalEvent.WaitOne(0))
					tookEvent = true;
				else
					return;

				// Existing sample data to evaluate
				var wandSampleFile = CalibrationDataModel.GetWandSampleFile;

				// If the device is no longer available (deviceManager.devices will be updated via checkdevicelist)
				// Raise the flag to reconnect to the device.
				if (!CheckDeviceConnection(selectedDevice))
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
					locator.GetCalibrationController().HandleReconnectToDevice(CurrentDeviceSerial);
					return;
				}

				// get the samples
				var messagePayloadResult = await selectedDevice.Tcp.SendReceiveAsync(new Message(GchMessageID.ProcessFloorWand, BitConverter.GetBytes((uint)WandSampleSetType.Orthogonal)), GchMessageID.ProcessFloorWandResponse, timeout_ms: 10000).ConfigureAwait(false);
				// Replaced by the out parameter of ProcessFloorWand before it is read.
				var result = WandSampleProcessor.WandSampleResult.Success;
				// Stored in the wand file before any check, so a rejected capture still overwrites
				// the previous orthogonal set.
				using (var ms = new MemoryStream(messagePayloadResult.Message.Payload))
				using (var br = new BinaryReader(ms))
					wandSampleFile.OrthogonalSampleSet = WandSampleProcessor.ProcessFloorWand(br, out result);

				// Check and complain if we got the wrong image data
				// Ortho and Calibration wand should be capable of being A & D cams and didn't have any mouse based behavior for limiting bad reads
				if (!IsSampleUsingOutboardCameras(wandSampleFile.OrthogonalSampleSet))
				{
					Debug.LogError("Orthogonal sample is missing necessary camera samples.");
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToSetGroundPlane));
					UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorGroundPlane));
					return;
				}

				// begin falcon wand correction
				bool falconCorrectionOccurred = false;
				// Orthogonal corrections apply only to Falcon devices with updated firmware, as
				// for the zero-azimuth capture.
				if (selectedDevice.IsFalcon && locator.GetCalibrationController().IsFalconFirmwareUpdated)
				{
					LogProcessor.Log("CalibrationSystem", $"Orthogonal wand correction enabled with WorldPoints.", true);
					// Needs at least four world points because the rotation check reads index 3.
					var correctionPoints = wandSampleFile.OrthogonalSampleSet.WorldPoints;
					// Passing false makes the rotation check measure against the right axis and
					// use SetGroundPlaneDegreeLimit.
					if (HandleRotationCorrection(correctionPoints, isTargettingForwardOrientation: false))
					{
						falconCorrectionOccurred = true;
					}
					else if (HandleWandOrthogonalPositionCorrection(correctionPoints[0]))
					{
						falconCorrectionOccurred = true;
					}
				}
				else
				{
					LogProcessor.Log("CalibrationSystem", $"Orthogonal wand correction disabled.", true);
				}
				// end falcon wand correction

				if (!falconCorrectionOccurred)
				{
					if (result == WandSampleProcessor.WandSampleResult.Success)
					{
						// log it
						LogProcessor.Log("CalibrationSystem", "Capturing ortho plane wand succeeded!", true);

						// log sample set, sample count, etc
						LogProcessor.Log(1, "CalibrationSystem", $"Ground Plan Sample Set: sample count = {wandSampleFile.OrthogonalSampleSet.Samples.Count}");
						// log sample info
						var samplePointsString = GetSamplePointString(wandSampleFile.OrthogonalSampleSet);
						LogProcessor.Log(2, "CalibrationSystem", $"Whole Set: " + samplePointsString);

						// Passing false compares the wand direction with image right instead of
						// image up.
						if (IsLineInAcceptableRange(wandSampleFile.OrthogonalSampleSet, false, SetGroundPlaneDegreeLimit))
						{
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.VerifiedGroundPlane));
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.OnGroundPlaneSet.Invoke());
						}
						else
						{
							LogProcessor.Log("CalibrationSystem", $"Orthogonal wand capture not set properly! Code: {result} ({(uint)result})", true);
							UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToVerifyLine));
							UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorLineOutOfRange));
						}
					}
					else
					{
						LogProcessor.Log("CalibrationSystem", $"An error occured during orthogonal wand capture! Code: {result} ({(uint)result})", true);
						UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToSetGroundPlane));
						UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorGroundPlane));
					}
				}
			}
			catch (Exception e)
			{
				LogProcessor.Log("An error occured during Orthogonal command: " + e.Message);
			}
			finally
			{
				if (tookEvent)
					startCalEvent.Set();
			}
		}

		/// <summary>
		/// Returns true when the ping completes and false on any exception; a new service object is
		/// made for each check.
		/// </summary>
		public async Task<bool> PerformInitialInternetCheck()
		{
			var pribevioService = new HawkService(new HttpServiceConfiguration());
			try
			{
				// The empty catch below turns every failure, including timeouts and DNS errors,
				// into a false result.
				await pribevioService.Ping().ConfigureAwait(false);
				return true;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Step 1 of FinishCalibrationCommand: a null or disconnected device gives false, after the
		/// UI is told and a reconnect is requested.
		/// </summary>
		private bool CheckForDeviceConnectionStep()
		{
			try
			{
				// For a disconnected device this also triggers the reset and manager refresh
				// inside CheckDeviceConnection.
				if (!CheckDeviceConnection(selectedDevice))
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
					locator.GetCalibrationController().HandleReconnectToDevice(CurrentDeviceSerial);
					Debug.LogError("  [1/7]: This calibration is invalid since no device is connected.");
				}
				else
					return true;
			}
			catch (Exception e) { Debug.LogError("Exception caught: " + e.Message); }
			return false;
		}

		/// <summary>
		/// Step 2: needs at least two captured wand sample sets; any exception, such as a null
		/// CalibrationWand, also gives false.
		/// </summary>
		private bool CheckForWandSamplesStep(CalibrationInfo calInfo)
		{
			try
			{
				// SampleSetCount > 1 means a session with exactly one captured set fails this
				// step.
				if (calInfo.CalibrationWand.SampleSets != null && calInfo.CalibrationWand.SampleSetCount > 1)
				{
					LogProcessor.Log($"  [2/7]: This calibration has the following number of wand sample sets: {calInfo.CalibrationWand.SampleSetCount}.");
					return true;
				}
				else
				{
					Debug.LogError("  [2/7]: This calibration has invalid wand sample sets.");
				}
			}
			catch (Exception e) { Debug.LogError("Exception caught: " + e.Message); }
			return false;
		}

		/// <summary>
		/// Step 3: the zero-azimuth set must exist and hold more than one sample.
		/// </summary>
		private bool CheckForAzimuthStep(CalibrationInfo calInfo)
		{
			try
			{
				// A capture with exactly one sample fails this check, while
				// ProcZeroAziWandCommand's line check needs exactly two.
				if (calInfo.CalibrationWand.ZeroAzimuthSampleSet != null && calInfo.CalibrationWand.ZeroAzimuthSampleSet.Samples.Count > 1)
				{
					LogProcessor.Log($"  [3/7]: This calibration has the following number of ZeroAzimuth sample sets: {calInfo.CalibrationWand.ZeroAzimuthSampleSet.Samples.Count}.");
					return true;
				}
				else
				{
					Debug.LogError("  [3/7]: This calibration has invalid ZeroAzimuth sample sets.");
				}
			}
			catch (Exception e) { Debug.LogError("Exception caught: " + e.Message); }
			return false;
		}

		/// <summary>
		/// Step 4: the orthogonal set must exist and hold more than one sample.
		/// </summary>
		private bool CheckForOrthoStep(CalibrationInfo calInfo)
		{
			try
			{
				if (calInfo.CalibrationWand.OrthogonalSampleSet != null && calInfo.CalibrationWand.OrthogonalSampleSet.Samples.Count > 1)
				{
					LogProcessor.Log($"  [4/7]: This calibration has the following number of Orthogonal sample sets: {calInfo.CalibrationWand.OrthogonalSampleSet.Samples.Count}.");
					return true;
				}
				else
				{
					LogProcessor.Log($"  [4/7]: This calibration has invalid Orthogonal sample sets. Aborting.");
				}
			}
			catch (Exception e) { Debug.LogError("Exception caught: " + e.Message); }
			return false;
		}
		/// <summary>
		/// Tries the server calibration up to three times, stopping early once the status is
		/// Completed, and returns the result of the last attempt or null.
		/// </summary>
		private async Task<CalibrationResult> AttemptServerSampleUpload()
		{
			// Counts attempts; it is bumped after both failed responses and exceptions.
			int retry = 0;
			int numOfRetries = 3;
			// Milliseconds to wait after each attempt that did not break out, including the last
			// one, so three failures take at least nine seconds of delays.
			int retryWaitDelay = 3000;
			CalibrationResult calResult = null;
			var wandSampleFile = CalibrationDataModel.GetWandSampleFile;
			var pribevioService = new HawkService(new HttpServiceConfiguration());
			var calSystemCalInfo = new CalibrationInfo() { CalibrationWand = wandSampleFile, Token = CalibrationToken };

			while (retry < numOfRetries)
			{
				try
				{
					// ConfigureAwait(false) means the rest of the retry loop and the caller's
					// continuation may run on a pool thread.
					var serverCalibrationResponse = await pribevioService.StartCalibration(calSystemCalInfo).ConfigureAwait(false);
					calResult = serverCalibrationResponse.CalibrationResult;
					// if we aren't of error nature, on success break out of the loop.
					if (String.Equals(calResult?.Status, CompletedStatus, StringComparison.CurrentCultureIgnoreCase))
						break;
				}
				catch (Exception e)
				{
					// Logs the attempt index starting from 0.
					Debug.LogError($"Attempt [{retry} failure: {e.Message}");
					// Kept in a field so the completion trigger can show the most recent upload
					// error to the user.
					uploadServerSamplesFailureException = e.Message;
				}
				retry++;
				await Task.Delay(retryWaitDelay).ConfigureAwait(false);
			}
			// This can be a non-null result whose status is not Completed; the caller only checks
			// for null.
			return calResult;
		}

		/// <summary>
		/// Sends the decoded calibration file to the device; any error text from the device is
		/// turned into an exception, so a normal return carries no error.
		/// </summary>
		private async Task<string> AttemptToUpdateDevice(byte[] calibrationResultFile)
		{
			// The IsFalcon flag is passed through so the TCP layer can format the file for the
			// device type.
			var sendCalibrationFileError = await selectedDevice.Tcp.SendCalibrationFile(calibrationResultFile, selectedDevice.IsFalcon).ConfigureAwait(false);
			if (!String.IsNullOrWhiteSpace(sendCalibrationFileError))
			{
				LogProcessor.Log($"  [6/7]: Unable to send successful calibration file to the device");
				throw new Exception("Calibration completed, but failed to send to device!  Details: " + sendCalibrationFileError);
			}
			LogProcessor.Log($"  [6/7]: Successful calibration file sent to the device");
			// Only non-Falcon devices are reset after the upload; a failed reset is logged and the
			// calibration still counts as sent.
			if (!selectedDevice.IsFalcon)
			{
				try { await selectedDevice.Tcp.ResetDevice().ConfigureAwait(false); }
				catch { LogProcessor.Log("CalibrationSystem", "Exception in successful calibration, but failed to reset device"); }
				LogProcessor.Log("CalibrationSystem", "Calibration sent to device, restarting...");
			}
			return sendCalibrationFileError;
		}

		/// <summary>
		/// Thin wrapper that always uses selectedDevice as the device whose height is queried.
		/// </summary>
		private async Task<double?> AttemptServerHeightResponse(HawkService service, CalibrationResult calResult)
		{
			return await HandleHeightResponse(service, selectedDevice, calResult);
		}

		/// <summary>
		/// Runs the seven checks and actions in order; each failure throws, and the single catch
		/// reports which steps passed and tells the UI the calibration failed.
		/// </summary>
		public async void FinishCalibrationCommand()
		{
			LogProcessor.Log("====================================================", true);
			LogProcessor.Log("Begin FinishCalibrationCommand()", true);
			// True only when this call took startCalEvent, so the finally block does not release
			// an event owned by a running wand capture.
			var tookEvent = false;
			// local scope variables to be evaluated for input in Popup message.  most of these serve as a true/false checker for each step of the calibration process.
			bool deviceConnectionVerification = false;
			bool wandSamplesVerification = false;
			bool azimuthVerification = false;
			bool orthoVerification = false;
			string sendCalibrationFileToDeviceError = null;
			CalibrationResult calResult = null;
			double? deviceHeightMM = null;

			try
			{
				// on first instance, will be set, subsequent clicks will not process while still processing
				if (startCalEvent.WaitOne(0))
					tookEvent = true;
				else
				{
					// When the gate is busy the failure is reported at once with every result
					// still null.
					UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnCalibrationCompleted(false, calResult, deviceHeightMM, uploadServerSamplesFailureException, sendCalibrationFileToDeviceError));
					LogProcessor.Log("Calibration Failed");
					return;
				}
				// One service instance is used later for the height query; the upload in step 5
				// creates its own.
				var pribevioService = new HawkService(new HttpServiceConfiguration());
				var wandSampleFile = CalibrationDataModel.GetWandSampleFile;
				var calInfo = new CalibrationInfo() { CalibrationWand = wandSampleFile, Token = CalibrationToken };

				// [1/7]
				deviceConnectionVerification = CheckForDeviceConnectionStep();
				// Each step's flag stays false when it throws, which is what the catch block logs
				// as the pass state.
				if (!deviceConnectionVerification) { throw new Exception("Unable to verify device"); }

				// [2/7]
				wandSamplesVerification = CheckForWandSamplesStep(calInfo);
				// Each step must pass before the next runs, so a failed sample check means no
				// server upload is attempted.
				if (!wandSamplesVerification) { throw new Exception("Unable to verify want samples"); }

				// [3/7]
				azimuthVerification = CheckForAzimuthStep(calInfo);
				if (!azimuthVerification) { throw new Exception("Unable to verify azimuth sample"); }

				// [4/7]
				orthoVerification = CheckForOrthoStep(calInfo);
				if (!orthoVerification) { throw new Exception("Unable to verify ortho sample"); }

				// [5/7]
				calResult = await AttemptServerSampleUpload();
				// Only a null result stops here; see AttemptServerSampleUpload for what a non-null
				// result can hold.
				if (calResult == null) { throw new Exception("Unable to verify server upload step"); }
				// The server returns the calibration file as Base64; invalid Base64 throws
				// FormatException and ends in the catch block.
				var calibrationResultFile = Convert.FromBase64String(calResult?.File);

				// [6/7]
				sendCalibrationFileToDeviceError = await AttemptToUpdateDevice(calibrationResultFile);
				//if a string was returned by AttemptToUpdateDevice, break out before we attempt to move on to [7/7]
				if (!String.IsNullOrEmpty(sendCalibrationFileToDeviceError))
				{ throw new Exception("Unable to verify device update due to the following error: " + sendCalibrationFileToDeviceError); }

				// [7/7] Grab new device height response and log to UI.
				deviceHeightMM = await AttemptServerHeightResponse(pribevioService, calResult);
				// On success HandleHeightResponse has already posted the successful completion, so
				// nothing more is sent here.
				if (deviceHeightMM == null) { throw new Exception("Unable to server height response"); }
			}
			catch (Exception ex)
			{
				// Each line below shows one step's flag, so a log reader can see how far the
				// sequence got.
				Debug.LogError("Calibration failed with this exception: " + ex.Message);
				Debug.LogError($"[1/7]: deviceConnectionVerification pass: {deviceConnectionVerification}");
				Debug.LogError($"[2/7]: wandSamplesVerification pass: {wandSamplesVerification}");
				Debug.LogError($"[3/7]: azimuthVerification pass: {azimuthVerification}");
				Debug.LogError($"[4/7]: orthoVerification pass: {orthoVerification}");
				Debug.LogError($"[5/7]: server upload pass: {calResult != null}");
				Debug.LogError($"[6/7]: update device pass: {String.IsNullOrEmpty(sendCalibrationFileToDeviceError)}");
				Debug.LogError($"[7/7]: height response pass: {deviceHeightMM != null}");

				// The values captured by the lambda are read when the dispatcher runs it, so they
				// are the final values of these locals.
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnCalibrationCompleted(
					false, calResult, deviceHeightMM, uploadServerSamplesFailureException, sendCalibrationFileToDeviceError));
				LogProcessor.Log("CalibrationSystem", "Exception Caught: Failed to calibrate: ex.Message = '" + ex.Message + "'");

				// The same message is also shown in the height result area of the controller.
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().SetCalibrationHeightResult("Exception Caught: Failed to calibrate: ex.Message = '" + ex.Message + "'"));
			}
			finally
			{
				if (tookEvent)
					startCalEvent.Set();
			}
		}

		/// <summary>
		/// Queries the server for the device's latest successful calibration height by model and
		/// serial; an error text gives null and an error message, otherwise the height is returned
		/// and success is reported.
		/// </summary>
		private async Task<double?> HandleHeightResponse(HawkService service, GCHawk device, CalibrationResult calResult)
		{
			double? deviceHeightMM = null;

			var heightResponse =
				await service.GetMostRecentSuccessfulCalibrationHeight(device.DeviceInfo.ModelNumber,
					device.DeviceInfo.SerialNumber);

			// A non-blank Error means failure even if a height came back.
			if (!String.IsNullOrWhiteSpace(heightResponse.Error))
			{
				LogProcessor.Log("CalibrationSystem", $"Failed to get device height from server.  Error: '{heightResponse.Error}'");
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().SetCalibrationHeightResult($"Failed to get device height from server.  Error: '{heightResponse.Error}'"));
			}
			else
			{
				deviceHeightMM = heightResponse.HeightMM;
				// Example: 3400 mm is above 3302, so a warning popup is queued, but the
				// calibration is still reported as successful below.
				if (deviceHeightMM < MinDeviceHeightMM || deviceHeightMM > MaxDeviceHeightMM)
					UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().DisplayHeightWarningPopup());
				// HeightFriendly is the server's display form of the height and is shown as is.
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().SetCalibrationHeightResult($"The device is installed at {heightResponse.HeightFriendly}."));
				// This is the only place that reports a successful calibration;
				// FinishCalibrationCommand relies on it.
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnCalibrationCompleted(true, calResult, deviceHeightMM, uploadServerSamplesFailureException, null));
			}
			// Null here makes FinishCalibrationCommand throw at step 7 and report failure.
			return deviceHeightMM;
		}

		// Add samples from the current session into the config file
		public void SaveCalibrationFile()
		{
			// saving Config File after the verification process has been completed.
			try
			{
				// The folder is created if needed, so the write below does not fail on a first
				// run.
				GlobalVariablesManager.EnsureCalibrationFolderExists();
				var wandSampleFile = CalibrationDataModel.GetWandSampleFile;
				// With no selected device the serial part is empty, so the name is just
				// WandFileName followed by FileFormat.
				var deviceSerialInfo = selectedDevice != null ? selectedDevice.DeviceInfo.SerialNumber : "";
				// DeleteCurrentCalibrationFile builds the same name in the same folder, so the two
				// methods must keep this format in step.
				var sampleSaveFileName = UniversalConstantMembers.WandFileName + deviceSerialInfo + UniversalConstantMembers.FileFormat;
				var filePath = Path.Combine(GlobalVariablesManager.GetCalibrationFolderPath(), sampleSaveFileName);


				// If debug mode is enabled - modified sample info will not be saved.
				string jsonData = "";
				// In debug mode the file holds only a serialized message string instead of the
				// sample data.
				if (UniversalConstantMembers.DebugFlag == true)
				{
					jsonData = JsonConvert.SerializeObject("Debug mode is enabled: Calibration file saved successfully.");
				}
				else
				{

					// The device handler may still be adding live sets on its own thread.
					lock (wandSampleFile.SampleSets)
						jsonData = JsonConvert.SerializeObject(wandSampleFile);
				}
				// FileMode.Create truncates an existing file, so each save replaces the previous
				// file for the same serial.
				using (var fs = new FileStream(filePath, FileMode.Create))
				using (var writer = new StreamWriter(fs))
					writer.Write(jsonData);
			}
			catch (Exception ex)
			{
				LogProcessor.Log("Failed to create config file: " + ex.Message);
			}
		}

		/// <summary>
		/// Deletes the file SaveCalibrationFile writes for the current serial; a missing file
		/// raises FileNotFoundException, which is only logged.
		/// </summary>
		public void DeleteCurrentCalibrationFile()
		{
			// Deletes the last written file for the supplied serial number.
			try
			{
				string serialNum = "";
				var wandSampleFile = CalibrationDataModel.GetWandSampleFile;

				// retriving the serial number to know whare next files will have to be saved.
				if (selectedDevice != null)
				{
					serialNum = selectedDevice.DeviceInfo.SerialNumber;
				}


				// Find the most recent file based on the Unix time propery
				int greatestUnixTime = 0;
				foreach (var folder in Directory.GetDirectories(Application.persistentDataPath))
				{
					if (folder.Contains(UniversalConstantMembers.CalibrationFolderName))
					{
						var folderName = Path.GetFileName(folder);
						if (folderName.StartsWith(UniversalConstantMembers.CalibrationFolderName))
						{
							if (Int32.TryParse(folderName.Split('_').LastOrDefault(), out var unixTime) && unixTime > greatestUnixTime)
							{
								greatestUnixTime = unixTime;
							}
						}

					}
				}
				// Built the same way as in SaveCalibrationFile, with an empty serial when no
				// device is selected.
				var jsonFilePath = $"{UniversalConstantMembers.WandFileName}{serialNum}{UniversalConstantMembers.FileFormat}";
				var filePath = Path.Combine(GlobalVariablesManager.GetCalibrationFolderPath(), jsonFilePath);

				//checking to see if the file exsits
				if (File.Exists(filePath))
				{
					// Only this session's calibration folder path is used for the delete.
					File.Delete(filePath);
					LogProcessor.Log("CalibrationSystem", $"Deleted file created in the current session: {jsonFilePath}");
				}
				else
				{
					throw new FileNotFoundException("No file found for serial number: " + serialNum + " in the current session");
				}

			}
			catch (Exception ex)
			{
				Debug.Log("Failed to delete samples file: " + ex.Message);
			}
		}

		/// <summary>
		/// Replaces the wand sample file with the newest saved one for the selected serial, or a
		/// fresh file when none is found, then raises the load event on the calling thread.
		/// </summary>
		public void LoadCalibrationFile()
		{
			var serialNum = selectedDevice != null ? selectedDevice.DeviceInfo.SerialNumber : "";
			CalibrationDataModel.SetWandSampleFile(LoadPreviousWandSampleFile(serialNum));
			// Raised directly instead of through the dispatcher, so this method is expected to be
			// called on the main thread.
			CalibrationMediator.TriggerOnLoadWandSampleFile();
		}

		/// <summary>
		/// Saves the current samples before replacing the wand file, so the old session is written
		/// to disk; then the device is cleared and the reset event is raised on the calling thread.
		/// </summary>
		public void ResetCalibrationProcess()
		{
			// make sure to save the config file
			SaveCalibrationFile();

			// create a new wand sample file
			CalibrationDataModel.SetWandSampleFile(new WandSampleFile());

			// clear the device
			selectedDevice = null;

			// change scene
			CalibrationMediator.TriggerOnReset();
		}

		/// <summary>
		/// Called for each network message from the subscription created in
		/// StartCalibrationCommand, on the observable's thread rather than Unity's main thread.
		/// </summary>
		public void TcpReceiveHandler(NetworkMessage message)
		{
			try
			{
				// Only wand sample data and calibration finished are handled. Others are ignored,
				// and handler exceptions are logged so the subscription stays alive.
				switch (message.Message.ID)
				{
					// Each wand sample set is parsed, stored and counted by
					// HandleWandSampleDataMessage.
					case GchMessageID.WandSampleData:
						{
							HandleWandSampleDataMessage(message.Message.Payload);
							break;
						}
					// Ends the wand capture and hands startCalEvent back.
					case GchMessageID.CalibrationFinished:
						{
							HandleCalibrationFinishedMessage(message.Message.Payload);
							break;
						}
				}
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}
		}

		/// <summary>
		/// Parses one wand sample set from the payload, makes it the current set, appends it to the
		/// file's sample sets, then classifies it by which cameras saw the wand and updates the
		/// counters and the UI.
		/// </summary>
		private void HandleWandSampleDataMessage(byte[] payload)
		{
			bool outboundDetectedToLeft = false;
			bool outboundDetectedToRight = false;
			bool leftInboundDetected = false;
			bool rightInboundDetected = false;
			bool isSampleValid = false;
			bool isInboundSample = false;
			bool isOutboundSample = false;
			// Assigned by ProcessWandSampleSet; the append below skips null, but the camera loop
			// reads Samples, so a null set throws and is logged by TcpReceiveHandler.
			WandSampleSet currentSampleSet;
			using (MemoryStream ms = new MemoryStream(payload))
			using (BinaryReader br = new BinaryReader(ms))
				currentSampleSet = WandSampleProcessor.ProcessWandSampleSet(br);
			// The current set is stored before the UI trigger is queued, so the main thread reads
			// the new set when the trigger runs.
			CalibrationDataModel.SetCurrentWandSampleSet(currentSampleSet);
			UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnNetworkWandSampleMessage());
			// Appended under the SampleSets lock, the same lock SaveCalibrationFile holds while
			// serializing.
			AddCurrentSampleToWandSampleCollection(currentSampleSet);

			foreach (WandSample sample in currentSampleSet.Samples)
			{
				// Only the four known camera IDs set a flag; other IDs are ignored.
				switch (sample.CameraID)
				{
					case (int)OutboardCameraID.LeftOutboardCameraID:
						outboundDetectedToLeft = true;
						break;
					case (int)InboardCameraID.RightInboardCameraID:
						rightInboundDetected = true;
						break;
					case (int)InboardCameraID.LeftInboardCameraID:
						leftInboundDetected = true;
						break;
					case (int)OutboardCameraID.RightOutboardCameraID:
						outboundDetectedToRight = true;
						break;
				}
			}
			// Determine what this sample included derive also the number of this in progress step
			if (outboundDetectedToLeft && outboundDetectedToRight)
			{
				// Both outboard cameras make an outboard sample.
				isSampleValid = true;
				isOutboundSample = true;
				outboardSampleCount++;
			}
			// The right outboard and right inboard pair increments leftInboardSampleCount as the
			// code stands.
			if (outboundDetectedToRight && rightInboundDetected)
			{
				isSampleValid = true;
				isInboundSample = true;
				leftInboardSampleCount++;
			}
			// The left outboard and left inboard pair increments rightInboardSampleCount; a set
			// seen by all four cameras bumps all three counters.
			if (outboundDetectedToLeft && leftInboundDetected)
			{
				isSampleValid = true;
				isInboundSample = true;
				rightInboardSampleCount++;
			}

			//Update the views accordingly
			if (isSampleValid)
			{
				// Both flags can be true at once when a set matched an outboard pair and an
				// inboard pair.
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnNetworkCalibrationPointSampleMessage(isInboundSample, isOutboundSample));
				WandSampleFile wandSampleFile = CalibrationDataModel.GetWandSampleFile;
				LogProcessor.Log("CalibrationSystem", $"Sample Sets count = {wandSampleFile.SampleSets.Count}, leftInboard {leftInboardSampleCount}, rightInboard {rightInboardSampleCount}");
			}
		}

		// this is our data that gets send when we are done capturing samples
		private void HandleCalibrationFinishedMessage(byte[] payload)
		{
			// Reads a little-endian-or-native uint from the first four bytes; a shorter payload
			// throws and TcpReceiveHandler logs it, leaving startCalEvent taken.
			var numberOfSamplesCollected = BitConverter.ToUInt32(payload, 0);
			LogProcessor.Log("CalibrationSystem", "Wand dance finished!", true);
			// Releases the gate taken by a successful StartCalibrationCommand, so the wand capture
			// and finish commands can run again.
			startCalEvent.Set();
		}

		/// <summary>
		/// Loads the previous wand sample file for the specified serial number.
		/// </summary>
		/// <param name="serialNumber">The serial number of the device.</param>
		/// <returns>The most recent previous wand sample file for the specified serial number.</returns>
		private WandSampleFile LoadPreviousWandSampleFile(string serialNumber)
		{
			// Stays empty when no matching file exists, which selects the fresh-file fallback
			// below.
			string previousFilePath = "";
			// Starting at MinValue means any existing file wins the first comparison.
			DateTime latestDateCreated = DateTime.MinValue;

			// Iterate over all the directories in the persistent data folder and search for files matching the supplied serial 
			// number.
			foreach (var folder in Directory.GetDirectories(Application.persistentDataPath))
			{
				// A substring match, so any folder whose path contains CalibrationFolderName is
				// searched.
				if (folder.Contains(UniversalConstantMembers.CalibrationFolderName))
				{
					// The pattern needs the serial right before the file extension; with an empty
					// serial every file of that format matches.
					foreach (var file in Directory.GetFiles(folder, "*" + serialNumber + UniversalConstantMembers.FileFormat))
					{
						// Newest is judged by last write time, not creation time, so a re-saved
						// older file counts as recent.
						DateTime fileDateCreated = File.GetLastWriteTime(file);

						if (fileDateCreated > latestDateCreated)
						{
							latestDateCreated = fileDateCreated;
							previousFilePath = file;
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(previousFilePath))
			{
				using (var stream = new StreamReader(previousFilePath))
				{
					// The reader's base stream is passed to WandSampleFile.Open and is closed when
					// the using block ends.
					WandSampleFile wandSampleFile = WandSampleFile.Open(stream.BaseStream);
					LogProcessor.Log("CalibrationSystem", $"Loaded previous wand sample file from: {previousFilePath}");
					return wandSampleFile;
				}
			}
			else
			{
				LogProcessor.Log("CalibrationSystem", $"No previous wand sample file found for serial number: {serialNumber}");
			}

			// Also reached when no file was found, so callers always get a non-null
			// WandSampleFile.
			return new WandSampleFile();
		}

		/// <summary>
		/// Always returns true; its result only serves as something to await.
		/// </summary>
		private async Task<bool> CheckDeviceList()
		{
			// we must await a generous amount of time for devices to find themselves
			deviceManager.Refresh();
			// Waits CheckDeviceListDelayMsec after each refresh, about two seconds in all, so
			// devices have time to answer before the list is read.
			await Task.Delay(CheckDeviceListDelayMsec);
			deviceManager.Refresh();
			await Task.Delay(CheckDeviceListDelayMsec);
			return true;
		}

		/// <summary>
		/// Returns false for null without side effects, true for a connected device, and for a
		/// disconnected one notifies the UI, tries a synchronous reset and refreshes the manager
		/// before returning false.
		/// </summary>
		private bool CheckDeviceConnection(GCHawk device)
		{
			if (device == null)
				return false;
			// Only the TCP connection state is checked here.
			if (device.Tcp.IsConnected)
				return true;
			// Posted through the dispatcher because callers may be on a background thread.
			UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToConnectDevice));
			// good measure, shake up the state; a reset that cannot reach the device fails quietly
			try { device.Tcp.ResetDevice().Wait(); } catch (AggregateException) { }
			// Refreshing lets the manager pick the device up again, so a later refresh or
			// reconnect can find it.
			deviceManager.Refresh();
			return false;
		}

		/// <summary>
		/// Clears the selection, then disconnects every device in the list; an exception from one
		/// disconnect stops the loop and is logged.
		/// </summary>
		public void ResetDeviceManager()
		{
			try
			{
				selectedDevice = null;

				// Index-based loop over the observable collection; a refresh changing it meanwhile
				// can throw, which the catch logs.
				for (var i = 0; i < devices.Count; i++)
				{
					devices[i].Tcp.Disconnect();
				}
			}
			catch (Exception e)
			{
				Debug.Log(e);
			}
		}

		/// <summary>
		/// Subscribed to Application.quitting in the constructor.
		/// </summary>
		public async void HandleAppQuit()
		{
			// StopCalibrationCommand is async void, so this task completes when that method
			// reaches its first await, not when the device replies.
			await Task.Run(() => StopCalibrationCommand());
			// Runs after the stop request has been started, disconnecting every listed device.
			ResetDeviceManager();
		}

		/// <summary>
		/// A null set is ignored so the collection never holds null entries.
		/// </summary>
		private void AddCurrentSampleToWandSampleCollection(WandSampleSet currentSampleSet)
		{
			if (currentSampleSet == null) return;
			var sampleSetFile = CalibrationDataModel.GetWandSampleFile;
			// Locked because this runs on the TCP handler thread while SaveCalibrationFile may be
			// serializing the same list.
			lock (sampleSetFile.SampleSets)
				sampleSetFile.SampleSets.Add(currentSampleSet);
		}

		/// <summary>
		/// True only when samples from both the left and the right outboard cameras are present in
		/// the set.
		/// </summary>
		private bool IsSampleUsingOutboardCameras(WandSampleSet sampleSet)
		{
			bool detectedToLeft = false;
			bool detectedToRight = false;
			// Only the two outboard cameras matter here. Samples from other cameras do not affect
			// the result.
			foreach (var sample in sampleSet.Samples)
			{
				// Other camera IDs fall through both branches and do not change the result.
				if (sample.CameraID == (int)OutboardCameraID.LeftOutboardCameraID)
				{
					detectedToLeft = true;
				}
				else if (sample.CameraID == (int)OutboardCameraID.RightOutboardCameraID)
				{
					detectedToRight = true;
				}
			}
			// both cameras are needed per requirements
			return detectedToLeft && detectedToRight;
		}

		// the padding is a margin of error around the target point
		// basically the margin is to give people a physical target to reach that isn't so exactly shaped around the neckline of a ruler
		private bool HandleWandAzimuthPositionCorrection(Vector3D topDot)
		{
			// Z is checked before X, so a wand off target on both axes is told to move sideways
			// first; the strict comparisons let values exactly on the box edge pass.
			if (topDot.Z < CenterLineWandTargetWorldPoint.z - CenterLineWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetCenterLineMoveWandRight));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandRight));
				return true;
			}
			else if (topDot.Z > CenterLineWandTargetWorldPoint.z + CenterLineWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetCenterLineMoveWandLeft));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandLeft));
				return true;
			}
			// X
			if (topDot.X < CenterLineWandTargetWorldPoint.x - CenterLineWandPadding)
			{
				// Example: a first point with X = -1000 is below -950, so the user is told to move
				// the wand up.
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetCenterLineMoveWandUp));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandUp));
				return true;
			}
			else if (topDot.X > CenterLineWandTargetWorldPoint.x + CenterLineWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetCenterLineMoveWandDown));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandDown));
				return true;
			}
			// False means the point is inside the padded box and no correction message was sent.
			return false;
		}

		// the padding is a margin of error around the target point
		// basically the margin is to give people a physical target to reach that isn't so exactly shaped around the neckline of a ruler
		private bool HandleWandOrthogonalPositionCorrection(Vector3D topDot)
		{
			// Example: with target Z -500 and padding 200, a first point at Z -750 is below -700
			// and asks the user to move the wand right.
			if (topDot.Z < GroundPlaneWandTargetWorldPoint.z - GroundPlaneWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetGroundPlaneMoveWandRight));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandRight));
				return true;
			}
			else if (topDot.Z > GroundPlaneWandTargetWorldPoint.z + GroundPlaneWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetGroundPlaneMoveWandLeft));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandLeft));
				return true;
			}
			// X
			if (topDot.X < GroundPlaneWandTargetWorldPoint.x - GroundPlaneWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetGroundPlaneMoveWandUp));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandUp));
				return true;
			}
			else if (topDot.X > GroundPlaneWandTargetWorldPoint.x + GroundPlaneWandPadding)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedSetGroundPlaneMoveWandDown));
				UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandDown));
				return true;
			}
			// False means the point lies inside the padded ground-plane box.
			return false;
		}

		/// <summary>
		/// Checks the wand direction from world points 0 and 3 against one axis and reports an
		/// out-of-range line when the score is over the limit; true means a problem was reported.
		/// </summary>
		private bool HandleRotationCorrection(List<Vector3D> points, bool isTargettingForwardOrientation)
		{

			// Points are converted from double Vector3D to float Unity vectors; the list needs at
			// least four entries.
			UnityEngine.Vector3 headDot = new Vector3((float)points[0].X, (float)points[0].Y, (float)points[0].Z);
			UnityEngine.Vector3 lastDot = new Vector3((float)points[3].X, (float)points[3].Y, (float)points[3].Z);
			// The unit vector from the last checked dot to the head dot; its length no longer
			// affects the score.
			UnityEngine.Vector3 aziWandVec = (headDot - lastDot).normalized;
			// The score is the absolute dot product with the axis times 90: 0 when the wand is
			// perpendicular to the axis, 90 when parallel. Example: a dot product of 0.2 gives 18,
			// under a limit of 20.
			float angleFromForward = MathF.Abs(Vector3.Dot(isTargettingForwardOrientation ? Vector3.forward : Vector3.right, aziWandVec) * 90f);
			// Both limits are currently 20, so the chosen branch only matters if one of them is
			// changed.
			int degreeLimit = isTargettingForwardOrientation ? SetCenterLineDegreeLimit : SetGroundPlaneDegreeLimit;
			// A score exactly equal to the limit passes.
			if (angleFromForward > degreeLimit)
			{
				UnityMainThreadDispatcher.Instance().Enqueue(() => CalibrationMediator.TriggerOnMessage(MessageType.FailedToVerifyLine));
				if (isTargettingForwardOrientation)
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetCenterLineImage(MessageComponent.MessageTypes.ErrorLineOutOfRange));
				}
				else
				{
					UnityMainThreadDispatcher.Instance().Enqueue(() => locator.GetCalibrationController().UpdateSetGroundPlaneImage(MessageComponent.MessageTypes.ErrorLineOutOfRange));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts only a set with exactly two samples; it averages point 0 and point 3 of both
		/// samples in image coordinates and checks the angle between their difference and image up
		/// or right.
		/// </summary>
		private bool IsLineInAcceptableRange(WandSampleSet set, bool azimuth, float degreesWithin)
		{
			// A null set, null samples or any count other than two fails early, without an
			// exception.
			if (set == null)
			{
				return false;
			}
			else if (set.Samples == null)
			{
				return false;
			}
			else if (set.Samples.Count != 2)
			{
				return false;
			}
			// Vector2 is a struct, so its fields are set one by one before use.
			Vector2 tipVector;
			Vector2 handleVector;

			// Each sample needs at least four points because index 3 is read below.
			WandSample sample1 = set.Samples[0];
			WandSample sample2 = set.Samples[1];
			tipVector.x = 0;
			tipVector.y = 0;

			tipVector.x += (float)sample1.Points[0].X;
			tipVector.y += (float)sample1.Points[0].Y;
			tipVector.x += (float)sample2.Points[0].X;
			tipVector.y += (float)sample2.Points[0].Y;
			// Example: point 0 at (100, 100) and (110, 100) averages to (105, 100).
			tipVector /= 2;
			handleVector.x = 0;
			handleVector.y = 0;
			handleVector.x += (float)sample1.Points[3].X;
			handleVector.y += (float)sample1.Points[3].Y;
			handleVector.x += (float)sample2.Points[3].X;
			handleVector.y += (float)sample2.Points[3].Y;
			// Example: point 3 at (100, 300) and (110, 300) averages to (105, 300).
			handleVector /= 2;

			// The difference is handle minus tip; with the examples above it is (0, 200),
			// normalized to (0, 1).
			Vector2 directionFromHandleToTip = (handleVector - tipVector).normalized;

			// For the example direction (0, 1) against Vector2.up the signed angle is 0, which
			// passes any positive limit.
			var angleToVertical = Vector2.SignedAngle(directionFromHandleToTip, azimuth ? Vector2.up : Vector2.right);
			LogProcessor.Log("CalibrationSystem", $"angle = {angleToVertical}, azimuth = {azimuth};; HANDLE VECTOR: {handleVector}, TIP VECTOR: {tipVector}");
			// Strict comparison, so an angle exactly at the limit is rejected.
			return Mathf.Abs(angleToVertical) < degreesWithin;
		}

		/// <summary>
		/// Builds one log string listing each sample and its points' X and Y values.
		/// </summary>
		private string GetSamplePointString(WandSampleSet set)
		{
			string samplePointsString = "";
			int sampleIndex = 0;
			// Not reset per sample, so point labels keep counting: two samples of four points give
			// point0 to point3, then point4 to point7.
			int pointIndex = 0;
			// Repeated string concatenation; the cost grows with the number of points, which
			// matters only for large sets.
			foreach (var sample in set.Samples)
			{
				samplePointsString += $" Sample {sampleIndex++}: (((";
				foreach (var point in sample.Points)
				{
					samplePointsString += $" point{pointIndex++} ({point.X}, {point.Y})";
				}
				samplePointsString += ")))  ";
			}
			return samplePointsString;
		}

	}
}
