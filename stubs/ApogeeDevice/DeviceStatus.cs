// Part of the APOGEE launch monitor stand-in: answers the status, settings, handedness, Wi-Fi, arming and shot requests.
using System;
using Newtonsoft.Json.Linq;

namespace ApogeeDevice
{
    // Status, settings, Wi-Fi, arming and shots: the requests of the AID's link and dashboard.
    public partial class Device
    {
        private void RegisterStatus()
        {
            Register("HostName", json => SendUpdate("HostName", State.sHostName));
            Register("IPAddress", json => SendUpdate("IPv4", Settings.IPAddress));
            Register("GetSerialNumber", json => SendUpdate("SerialNumber", State.sSerialNumber));
            Register("Version", json => SendUpdate("Version", State.sVersion));
            Register("FanSpeeds", json => EachUnit((unit, bLeft) =>
                SendUpdate("FanSpeed", new { Fan1 = unit.iFan1, Fan2 = unit.iFan2, LeftHanded = bLeft })));
            Register("Temperatures", json => EachUnit((unit, bLeft) =>
                SendUpdate("IRTemperatures", new { IR1 = unit.fTemperature1, IR2 = unit.fTemperature2, LeftHanded = bLeft })));
            Register("GetClubCameraStatus", json => EachUnit((unit, bLeft) =>
                SendUpdate((bLeft ? "Left" : "") + "ClubCameraIntialized", new { Initialized = unit.bClubCamera })));
            Register("GetBallCameraStatus", json => EachUnit((unit, bLeft) =>
                SendUpdate((bLeft ? "Left" : "") + "BallCameraIntialized", new { Initialized = unit.bBallCamera })));
            Register("RecalibrationStatus", json => EachUnit((unit, bLeft) => Send("NeedsRecalibration", State.bDualTee
                ? new { Details = unit.bNeedsRecalibration, DualTeeSide = bLeft ? "Left" : "Right" }
                : (object)new { Details = unit.bNeedsRecalibration })));
            Register("MicStatus", json => SendUpdate("MicOnline", State.bMicOnline));
            Register("LaserStatus", json => SendUpdate("LaserOnline", State.bLaserOnline));
            Register("MicOnline", json =>
            {
                State.bMicOnline = json.Value<bool>("Details");
                SendUpdate("MicOnline", State.bMicOnline);
            });
            Register("LaserOnline", json =>
            {
                State.bLaserOnline = json.Value<bool>("Details");
                SendUpdate("LaserOnline", State.bLaserOnline);
            });
            Register("Handedness", json =>
            {
                State.bRightHanded = json.Value<bool>("IsRightHanded");
                Send("ApogeeUtilityUpdate", new { SubType = "Handedness", RightHanded = State.bRightHanded });
            });
            Register("HandednessStatusRequest", json =>
                Send("DualTeeStatus", new { DualTee = State.bDualTee, RightHanded = State.bRightHanded }));
            Register("RequestApogeeSettings", json =>
            {
                JObject settings = JObject.FromObject(State.Settings);
                settings.Merge(JObject.FromObject(State.Adjustments));
                Send("ApogeeSettings", settings);
            });
            Register("DevToolkitAdjustments", json => State.Adjustments = json.ToObject<Adjustments>());
            Register("ResetDefaultCalibrationSettings", json =>
            {
                if (State.sResetAnswer == "silent")
                {
                    return;
                }
                bool bSuccess = State.sResetAnswer == "ok";
                if (bSuccess)
                {
                    State.Settings = new CalibrationSettings();
                    EachUnit((unit, bLeft) => unit.bNeedsRecalibration = true);
                }
                string sDetails = bSuccess ? "Calibration settings reset to defaults" : "Could not reset calibration settings";
                Send("ResetDefaultCalibrationSettings", new { Success = bSuccess, Master = true, Details = sDetails });
                if (State.bDualTee)
                {
                    Send("SlaveResetDefaultCalibrationSettings", new { Success = bSuccess, Master = false, Details = sDetails });
                }
            });
            Register("Reboot", json => Reboot());
            Register("InCalibration", json => State.bInCalibration = json.Value<bool>("Calibrating"));
            Register("PhysicalCameraCalibration", json =>
            {
                State.bPhysicalCameraCalibration = json.Value<bool>("Calibrating");
                Send("PhysicalCameraCalibration", new { Set = State.bPhysicalCameraCalibration });
            });
            Register("StartConfigUtility", json => State.bConfigUtility = true);
            Register("StopConfigUtility", json => State.bConfigUtility = false);
            Register("ShotType", json => State.bPutting = json.Value<bool>("IsPutting"));
            Register("Command", json => State.bArmed = (string)json["SubType"] == "Arm");
            Register("GetArmedState", json => Send("ReturningArmedState", new { Armed = State.bArmed }));
            Register("SetWiFiCredentials", json =>
            {
                string sNetworkName = (string)json["NetworkName"];
                bool bSuccess = !string.IsNullOrEmpty(sNetworkName);
                if (bSuccess)
                {
                    if (!State.lsWiFiProfiles.Contains(sNetworkName))
                    {
                        State.lsWiFiProfiles.Add(sNetworkName);
                    }
                    State.sConnectedProfile = sNetworkName;
                }
                Send("WiFiCredentialsSet", new { Success = bSuccess });
            });
            Register("GetWlanProfileList", json => SendWirelessProfiles());
            Register("RequestWlanRefresh", json => SendWirelessProfiles());
            Register("RequestWlanDisconnect", json =>
            {
                State.sConnectedProfile = "";
                SendConnectedProfile();
            });
            Register("GetConnectedWlanProfile", json => SendConnectedProfile());
            Register("SimulateShot", json => SendShot());
        }

        // Right (the master) always, Left when dual tee.
        private void EachUnit(Action<DeviceUnit, bool> action)
        {
            action(State.Right, false);
            if (State.bDualTee)
            {
                action(State.Left, true);
            }
        }

        // Sent when a console line changes the state, as the device tells of its own changes.
        private void PushStatus()
        {
            SendUpdate("MicOnline", State.bMicOnline);
            SendUpdate("LaserOnline", State.bLaserOnline);
            Send("DualTeeStatus", new { DualTee = State.bDualTee, RightHanded = State.bRightHanded });
        }

        private void SendWirelessProfiles()
        {
            JObject list = new JObject();
            for (int i = 0; i < State.lsWiFiProfiles.Count; i++)
            {
                list[i.ToString()] = State.lsWiFiProfiles[i];
            }
            Send("WirelessProfiles", new { ProfileCount = State.lsWiFiProfiles.Count, ProfileList = list });
        }

        private void SendConnectedProfile()
        {
            Send("GetConnectedWlanProfile", new { Connected = State.sConnectedProfile != "", ConnectedProfile = State.sConnectedProfile });
        }

        // The base shot with the developer adjustments: the speed ones are factors, the others are added.
        private void SendShot()
        {
            Shot shot = State.BaseShot;
            Adjustments adjust = State.Adjustments;
            float fBallSpeed = shot.BallSpeed * adjust.BallSpeedAdjustment;
            float fClubSpeed = shot.ClubHeadSpeed * adjust.ClubSpeedAdjustment;
            float fBackSpin = shot.BackSpin + adjust.BackSpinAdjustment;
            float fSideSpin = shot.SideSpin + adjust.SideSpinAdjustment;
            Send("SetShotData", new
            {
                BallData = new
                {
                    BallSpeed = fBallSpeed,
                    LaunchAngle = shot.LaunchAngle + adjust.LaunchAngleAdjustment,
                    LaunchDirection = shot.LaunchDirection,
                    BackSpin = fBackSpin,
                    SideSpin = fSideSpin,
                    SpinAxis = (float)(Math.Atan2(fSideSpin, fBackSpin) * 180 / Math.PI),
                    TotalSpin = (float)Math.Sqrt(fBackSpin * fBackSpin + fSideSpin * fSideSpin),
                    DecentAngle = shot.DecentAngle
                },
                ClubData = new
                {
                    ClubHeadSpeed = fClubSpeed,
                    ClubAnglePath = shot.ClubAnglePath + adjust.ClubPathAngleAdjustment,
                    ClubAngleFace = shot.ClubAngleFace,
                    AttackAngle = shot.AttackAngle,
                    SmashFactor = fClubSpeed == 0 ? 0 : fBallSpeed / fClubSpeed,
                    ClubType = "W",
                    ClubDetail = "Driver"
                }
            });
        }
    }
}
