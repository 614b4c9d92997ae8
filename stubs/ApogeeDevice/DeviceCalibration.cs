// Part of the APOGEE launch monitor stand-in: answers the calibration wizard's requests (scans, camera images, saved settings).
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ApogeeDevice
{
    // What the AID's calibration wizard asks of the launch monitor: default settings, the alignment scan (the template
    // and the internal cameras square or not), camera images, grayscale scans, the test shot's readiness and the saved
    // settings. Scans and image streams run on a half-second tick, for the link that started them.
    public class WizardState
    {
        public bool bTemplateSquare = true;
        public bool bInternalCamerasSquare = true;
        public float fRotation = 0.1f; // the unit's rotation that the critical alignment measures, in degrees
        public bool bGrayRectanglesTemplate;
        public bool bTF3Connected = true;
        public bool bBallOnTee = true;
        public bool bAnswerSaves = true;
        public bool bPlaceTemplateScreen;
        public int iLightingCamera;
        public bool bCriticalAlignmentStarted;
        public float[] afManufacturingAngles;
        public bool bAlignmentScan;
        public bool bCriticalAlignment;
        public int iGrayscaleTicks; // ticks left of the running grayscale scan
        public int[] aiStreamCameras = new int[0];
        public int iImageNumber;
    }

    public partial class Device
    {
        private static readonly byte[] s_abCameraImage = ReadCameraImage();
        private Timer m_wizardTimer;
        private Socket m_wizardLink;

        private static byte[] ReadCameraImage()
        {
            using (Stream stream = typeof(Device).Assembly.GetManifestResourceStream("ApogeeDevice.BlankCamera.png"))
            {
                byte[] abImage = new byte[stream.Length];
                stream.ReadExactly(abImage);
                return abImage;
            }
        }

        private void RegisterCalibration()
        {
            Register("RequestDefaultApogeeSettings", json =>
            {
                JObject settings = JObject.FromObject(new CalibrationSettings());
                settings.Merge(JObject.FromObject(State.Adjustments));
                Send("DefaultApogeeSettings", settings);
            });
            Register("PlaceTemplateScreenActive", json => State.Wizard.bPlaceTemplateScreen = json.Value<bool>("Active"));
            Register("SetLightingCalibrationCamera", json => State.Wizard.iLightingCamera = json.Value<int>("Camera"));
            Register("ToggleAlignmentScan", json =>
            {
                State.Wizard.bAlignmentScan = json.Value<bool>("Enabled");
                State.Wizard.bCriticalAlignment = json.Value<bool>("CriticalAlignment");
                m_wizardLink = m_client;
                if (State.Wizard.bAlignmentScan)
                {
                    Send("CalibrationTemplate", new { TempateType = State.Wizard.bGrayRectanglesTemplate ? "GSRectangle" : "Standard" });
                }
            });
            Register("StartCriticalAlignment", json => State.Wizard.bCriticalAlignmentStarted = true);
            Register("SaveManufacturingAngle", json =>
            {
                State.Wizard.afManufacturingAngles = json["Settings"]["RotationOffsetsCam0"].Concat(json["Settings"]["RotationOffsetsCam1"])
                    .Select(angle => (float)angle).ToArray();
                State.Wizard.bInternalCamerasSquare = true;
            });
            Register("RequestStartStreamingImages", json =>
            {
                State.Wizard.aiStreamCameras = json["CameraIndices"].ToObject<int[]>();
                m_wizardLink = m_client;
            });
            Register("RequestStopStreamingImages", json => State.Wizard.aiStreamCameras = new int[0]);
            Register("ToggleGrayscaleScan", json => StartGrayscaleScan(json.Value<bool>("Enabled")));
            Register("AutoGrayscaleAdjustment", json =>
            {
                if (!json.Value<bool>("Alignment"))
                {
                    StartGrayscaleScan(true);
                }
            });
            Register("ManualGreyscaleAdjust", json =>
            {
                if (json.Value<int>("CameraNum") == 0)
                {
                    State.Settings.GainCam0 += json.Value<int>("Adjustment");
                }
                else
                {
                    State.Settings.Gain += json.Value<int>("Adjustment");
                }
                if (!json.Value<bool>("Alignment"))
                {
                    StartGrayscaleScan(true);
                }
            });
            // arming (DeviceStatus.cs) also tells whether the TF3 is connected and the ball is on the tee
            Action<JObject> command = m_handlers["Command"];
            Register("Command", json =>
            {
                command(json);
                SendReadiness();
            });
            Register("SaveFileSettings", json =>
            {
                if (!json.Value<bool>("TemporarySave"))
                {
                    JObject settings = (JObject)json["Settings"];
                    JToken gain = settings["Gain"];
                    settings.Remove("Gain");
                    CalibrationSettings saved = settings.ToObject<CalibrationSettings>();
                    saved.GainCam0 = (int)gain[0];
                    saved.Gain = (int)gain[1];
                    saved.DistancePerPixelXCam1 = saved.DistancePerPixelX;
                    saved.DistancePerPixelYCam1 = saved.DistancePerPixelY;
                    State.Settings = saved;
                }
                if (State.Wizard.bAnswerSaves)
                {
                    Send("SettingsSaved");
                }
            });
            Register("SetNeedsRecalibration", json =>
                ((string)json["Side"] == "Left" ? State.Left : State.Right).bNeedsRecalibration = json.Value<bool>("RecalibrationNeeded"));
            m_wizardTimer = new Timer(WizardTick, null, 500, 500);
        }

        // Console lines "set square|internal|template|tf3|ball|saves on|off" and "set rotation <degrees>".
        private bool SetCalibration(string sField, string sValue, bool bOn)
        {
            switch (sField)
            {
                case "square": State.Wizard.bTemplateSquare = bOn; break;
                case "internal": State.Wizard.bInternalCamerasSquare = bOn; break;
                case "template": State.Wizard.bGrayRectanglesTemplate = sValue == "gs"; break;
                case "tf3": State.Wizard.bTF3Connected = bOn; SendReadiness(); break;
                case "ball": State.Wizard.bBallOnTee = bOn; SendReadiness(); break;
                case "saves": State.Wizard.bAnswerSaves = bOn; break;
                case "rotation": return float.TryParse(sValue, out State.Wizard.fRotation);
                default: return false;
            }
            return true;
        }

        private void SendReadiness()
        {
            Send("TF3Connected", new { Connected = State.Wizard.bTF3Connected });
            Send("BallDetected", new { IsDetected = State.bArmed && State.Wizard.bBallOnTee });
        }

        // A scan takes six ticks: an update each tick, then each camera's result and the end.
        private void StartGrayscaleScan(bool bOn)
        {
            State.Wizard.iGrayscaleTicks = bOn ? 6 : 0;
            m_wizardLink = m_client;
        }

        private void WizardTick(object state)
        {
            lock (State)
            {
                WizardState wizard = State.Wizard;
                if (m_client == null || m_client != m_wizardLink)
                {
                    // a new link (or none): what the last one started stops
                    m_wizardLink = m_client;
                    wizard.bAlignmentScan = false;
                    wizard.iGrayscaleTicks = 0;
                    wizard.aiStreamCameras = new int[0];
                    return;
                }
                CalibrationSettings settings = State.Settings;
                if (wizard.bAlignmentScan)
                {
                    float fOffset = wizard.bTemplateSquare ? 0.05f : 2.5f;
                    float fInternal = wizard.fRotation + (wizard.bInternalCamerasSquare ? 0 : 0.8f);
                    Send(wizard.bCriticalAlignment ? "CriticalAlignmentData" : "AlignmentData", new
                    {
                        CenterGain = settings.Gain,
                        OffsetGain = settings.GainCam0,
                        BallDiameterCam0 = 42,
                        BallDiameterCam1 = 46,
                        DeviceSquare = wizard.bTemplateSquare,
                        InternalCamerasSquare = wizard.bInternalCamerasSquare,
                        settings.DistancePerPixelXCam1,
                        settings.DistancePerPixelYCam1,
                        settings.DistancePerPixelXCam0,
                        settings.DistancePerPixelYCam0,
                        settings.AOIStartPoint0X,
                        settings.AOIStartPoint0Y,
                        settings.AOIStartPoint1X,
                        settings.AOIStartPoint1Y,
                        DeviceOffsetsCam0 = new[] { fOffset, -fOffset, fOffset },
                        DeviceOffsetsCam1 = new[] { -fOffset, fOffset, -fOffset },
                        RotationOffsetsCam0 = new[] { fInternal, fInternal, fInternal },
                        RotationOffsetsCam1 = new[] { wizard.fRotation, wizard.fRotation, wizard.fRotation }
                    });
                }
                if (wizard.iGrayscaleTicks > 0)
                {
                    JObject scan = JObject.FromObject(new { GrayscaleMin = 35, GrayscaleMax = 115, settings.GainCam0, settings.Gain });
                    Send("GrayscaleScanUpdate", scan);
                    if (--wizard.iGrayscaleTicks == 0)
                    {
                        scan["Success"] = true;
                        for (int iCamera = 0; iCamera < 2; iCamera++)
                        {
                            scan["Camera"] = iCamera;
                            Send("GrayscaleScanCamSuccess", scan);
                        }
                        int[][][] aaaiGrayscales = { new[] { new[] { 35, 115 } }, new[] { new[] { 35, 115 } } };
                        scan.Remove("Camera");
                        scan["TriggerGrayscales"] = scan["PuttingTriggerGrayscales"] = scan["DynamicGrayscales"] = JArray.FromObject(aaaiGrayscales);
                        Send("GrayscaleScanFinished", scan);
                    }
                }
                if (wizard.aiStreamCameras.Length > 0)
                {
                    // one image a tick, the cameras in turn, its bytes right behind its message
                    int iCamera = wizard.aiStreamCameras[wizard.iImageNumber % wizard.aiStreamCameras.Length];
                    lock (m_sendLock)
                    {
                        Send("IncomingBinaryImage", new { Bytes = s_abCameraImage.Length, CameraIndex = iCamera, ImageNumber = wizard.iImageNumber++, Format = "png" });
                        try
                        {
                            m_client?.Send(s_abCameraImage);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
