/*
 * Message classes that get sent out; each derives from BaseMessage and sets Type to a fixed string
 * in its constructor. The receiver can only tell messages apart by that string, so it must match
 * exactly, and it often differs from the class name. Payload goes in extra public fields or
 * properties, which stay at their defaults (false, 0, null) unless the sender assigns them.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Apogee.Comms
{
    #region outgoing to heartbeat.py
    /// <summary>
    /// Does not derive from BaseMessage and has no Type; it only carries Location.
    /// </summary>
    public class InstallLocation{public string Location{get;set;}}
    /// <summary>
    /// Type is the only shared member and the key that tells messages apart; a BaseMessage built
    /// directly leaves it null.
    /// </summary>
    public class BaseMessage{public string Type{get;set;}}

    /// <summary>
    /// Plain acknowledgement: Type "ACK" with no payload.
    /// </summary>
    public class ACKMessage : BaseMessage
    {
        public ACKMessage()
        {
            Type = "ACK";
        }
    }

    public class HandshakeMessage : BaseMessage
    {
        public HandshakeMessage()
        {
            Type = "Handshake";
        }
    }

    /// <summary>
    /// The Type string is "IPAddress"; "Request" appears only in the class name.
    /// </summary>
    public class IPAddressRequest : BaseMessage
    {
        public IPAddressRequest()
        {
            Type = "IPAddress";
        }
    }

    /// <summary>
    /// Sent as "GetSerialNumber", not the class name, so a search by Type must use that string.
    /// </summary>
    public class SerialNumberRequest : BaseMessage
    {
        public SerialNumberRequest()
        {
            Type = "GetSerialNumber";
        }
    }

    public class HostNameRequest : BaseMessage
    {
        public HostNameRequest()
        {
            Type = "HostName";
        }
    }

    /// <summary>
    /// Request-only messages such as this one, Temperatures and Version carry no payload beyond
    /// Type.
    /// </summary>
    public class FanSpeedsRequest : BaseMessage
    {
        public FanSpeedsRequest()
        {
            Type = "FanSpeeds";
        }
    }

    public class TemperatureRequest : BaseMessage
    {
        public TemperatureRequest()
        {
            Type = "Temperatures";
        }
    }    

    public class VersionRequest : BaseMessage
    {
        public VersionRequest()
        {
            Type = "Version";
        }
    }    

    /// <summary>
    /// Club and ball camera status requests have Type strings equal to their class names.
    /// </summary>
    public class GetClubCameraStatus : BaseMessage
    {
        public GetClubCameraStatus()
        {
            Type = "GetClubCameraStatus";
        }
    }    

    public class GetBallCameraStatus : BaseMessage
    {
        public GetBallCameraStatus()
        {
            Type = "GetBallCameraStatus";
        }
    }

    public class SystemDateTimeRequest : BaseMessage
    {
        public SystemDateTimeRequest()
        {
            Type = "SystemDateTime";
        }
    }

    //Mic and laser toggles
    public class SetMicOnlineMessage : BaseMessage
    {
        /// <summary>
        /// Details carries the on/off value and defaults to false, so it goes out false unless
        /// assigned before sending.
        /// </summary>
        public SetMicOnlineMessage()
        {
            Type = "MicOnline";
        }
        public bool Details{get; set;}
    }

    /// <summary>
    /// Same shape as the mic message: a bool Details under its own Type.
    /// </summary>
    public class SetLaserOnlineMessage : BaseMessage
    {
        public SetLaserOnlineMessage()
        {
            Type = "LaserOnline";
        }
        public bool Details{get; set;}
    }

    /// <summary>
    /// Details is a string here and is null unless set.
    /// </summary>
    public class GrabLatestLog : BaseMessage
    {
        public GrabLatestLog()
        {
            Type = "GrabLatestLog";
        }
        public string Details{get; set;}
    }

    public class StartUpdateMessage : BaseMessage
    {
        public StartUpdateMessage()
        {
            Type = "StartUpdate";
        }
    }

    /// <summary>
    /// Settings holds an ApogeeSettings reference and is null unless assigned; both bools default
    /// to false.
    /// </summary>
    public class ToggleGrayscaleScanMessage : BaseMessage
    {
        public bool Enabled;
        public Apogee.Settings.ApogeeSettings Settings;
        public bool CalibrationContinuation;
        public ToggleGrayscaleScanMessage()
        {
            Type = "ToggleGrayscaleScan";
        }
    }

    public class ToggleAlignmentScanMessage : BaseMessage
    {
        public bool Enabled;
        public bool CriticalAlignment;
        public ToggleAlignmentScanMessage()
        {
            Type = "ToggleAlignmentScan";
        }
    }

    /// <summary>
    /// Paired with StopConfigUtilityMessage; neither carries a payload.
    /// </summary>
    public class StartConfigUtilityMessage : BaseMessage
    {
        public StartConfigUtilityMessage()
        {
            Type = "StartConfigUtility";
        }
    }

    public class StopConfigUtilityMessage : BaseMessage
    {
        public StopConfigUtilityMessage()
        {
            Type = "StopConfigUtility";
        }
    }

    /// <summary>
    /// Same three fields as SaveManufacturingAngle; only the Type string tells the two apart.
    /// </summary>
    public class SaveFileSettingsMessage : BaseMessage
    {
         public Apogee.Settings.ApogeeSettings Settings;
         public bool TemporarySave;
         public bool Manufacturing;
         public SaveFileSettingsMessage()
        {
            Type = "SaveFileSettings";
        }
    }

    public class HandednessMessage : BaseMessage
    {
        /// <summary>
        /// Defaults to false, so a new message reports left-handed unless set.
        /// </summary>
        public bool IsRightHanded;
        public HandednessMessage()
        {
            Type = "Handedness";    
        }
    }

    //Image Streaming
    public class RequestStartStreamingImagesMessage : BaseMessage
    {
        public RequestStartStreamingImagesMessage()
        {
            Type = "RequestStartStreamingImages";    
        }
        /// <summary>
        /// Null until assigned; holds the indices of the cameras to stream.
        /// </summary>
        public List<int> CameraIndices{get;set;}
    }

    public class RequestStopStreamingImagesMessage : BaseMessage
    {
        public RequestStopStreamingImagesMessage()
        {
            Type = "RequestStopStreamingImages";    
        }
    }

    /// <summary>
    /// Has the same Calibrating flag as PhysicalCameraCalibration but a different Type.
    /// </summary>
    public class InCalibrationMessage : BaseMessage
    {
        public bool Calibrating;
        public InCalibrationMessage()
        {
            Type = "InCalibration";
        }
    }

    public class PhysicalCameraCalibration : BaseMessage
    {
        public bool Calibrating;
        public PhysicalCameraCalibration()
        {
            Type = "PhysicalCameraCalibration";
        }
    }

    public class SaveManufacturingAngle : BaseMessage
    {
        public Apogee.Settings.ApogeeSettings Settings;
        public bool TemporarySave;
        public bool Manufacturing;
        public SaveManufacturingAngle()
        {
            Type = "SaveManufacturingAngle";
        }
    }

    /// <summary>
    /// Arm and Disarm both send Type "Command"; only SubType, set in each constructor, tells them
    /// apart. SubType is a public field, so a caller can overwrite it.
    /// </summary>
    public class Arm : BaseMessage
    {
        public string SubType;
        public Arm()
        {
            Type = "Command";
            SubType = "Arm";

        }
    }

    public class Disarm : BaseMessage
    {
        public string SubType;
        public Disarm()
        {
            Type = "Command";
            SubType = "Disarm";
        }
    }

    /// <summary>
    /// Sent with Type "ShotType"; IsPutting carries the choice and defaults to false.
    /// </summary>
    public class SetPutting : BaseMessage
    {
        public bool IsPutting;
        public SetPutting()
        {
            Type = "ShotType";
        }
    }

    /// <summary>
    /// NetworkName and Password travel as plain string fields in the message body.
    /// </summary>
    public class SetWiFiCredentialsMessage : BaseMessage
    {
        public string NetworkName;
        public string Password;
        public SetWiFiCredentialsMessage()
        {
            Type = "SetWiFiCredentials";
        }
    }

    /// <summary>
    /// The Type is spelled "Greyscale", while ToggleGrayscaleScan and AutoGrayscaleAdjustment use
    /// "Grayscale"; each must be kept exactly as written.
    /// </summary>
    public class ManualGreyscaleAdjustMessage : BaseMessage
    {
        public bool Alignment;
        public int CameraNum;
        public int Adjustment;
        public ManualGreyscaleAdjustMessage()
        {
            Type = "ManualGreyscaleAdjust";
        }
    }

    public class AutoGrayscaleAdjustmentMessage : BaseMessage
    {
        public bool Alignment;
        public bool OffsetCamera;
        public AutoGrayscaleAdjustmentMessage()
        {
            Type = "AutoGrayscaleAdjustment";
        }
    }

    /// <summary>
    /// Side starts as "NA" rather than null, so it is always set even when the caller names no
    /// side.
    /// </summary>
    public class SetNeedsRecalibrationMessage : BaseMessage
    {
        public bool RecalibrationNeeded;
        public string Side;
        public SetNeedsRecalibrationMessage()
        {
            Type = "SetNeedsRecalibration";
            Side = "NA";
        }
    }   

    public class SetLightingCalibrationCameraMessage : BaseMessage
    {
        public int Camera;
        public SetLightingCalibrationCameraMessage()
        {
            Type = "SetLightingCalibrationCamera";
        }
    }

    /// <summary>
    /// Type is "StartSendZipFile"; Bytes is a long, so sizes past int range (about 2 GiB) still
    /// fit.
    /// </summary>
    public class ZipFileMessage : BaseMessage
    {
        public string FileName;
        public long Bytes;
        public ZipFileMessage()
        {
            Type = "StartSendZipFile";
        }
    }

    public class PrepForFWUpdateMessage : BaseMessage
    {
        public PrepForFWUpdateMessage()
        {
            Type = "PrepForFWUpdate";
        }
    }

    public class GetWlanProfileListMessage : BaseMessage
    {
        public GetWlanProfileListMessage()
        {
            Type = "GetWlanProfileList";
        }
    }

    /// <summary>
    /// Despite the "Get" prefix, Type is "RequestWlanRefresh".
    /// </summary>
    public class GetRequestWlanRefresh : BaseMessage
    {
        public GetRequestWlanRefresh()
        {
            Type = "RequestWlanRefresh";
        }
    }

    public class GetRequestWlanDisconnect : BaseMessage
    {
        /// <summary>
        /// Names the network to disconnect from; null unless assigned.
        /// </summary>
        public string NetworkName;
        public GetRequestWlanDisconnect()
        {
            Type = "RequestWlanDisconnect";
        }
    }

    public class GetConnectedWlanProfileMessage : BaseMessage
    {
        public GetConnectedWlanProfileMessage()
        {
            Type = "GetConnectedWlanProfile";
        }
    }

    public class GetArmedStateMessage : BaseMessage
    {
        public GetArmedStateMessage()
        {
            Type = "GetArmedState";
        }
    }


    /// <summary>
    /// Paused defaults to false, so the message must be set to true to pause.
    /// </summary>
    public class PauseUpdatesMessage : BaseMessage
    {
        public bool Paused;
        public PauseUpdatesMessage()
        {
            Type = "PauseUpdates";
        }
    }

    public class SimulateShotMessage : BaseMessage
    {
        public SimulateShotMessage()
        {
            Type = "SimulateShot";
        }
    }

    public class PlaceTemplateScreenActiveMessage : BaseMessage
    {
        public bool Active;
        public PlaceTemplateScreenActiveMessage()
        {
            Type = "PlaceTemplateScreenActive";
        }
    }

    /// <summary>
    /// Asks for handedness under Type "HandednessStatusRequest"; HandednessMessage, Type
    /// "Handedness", is the one that carries IsRightHanded.
    /// </summary>
    public class RequestHandednessMessage : BaseMessage
    {
        public RequestHandednessMessage()
        {
            Type = "HandednessStatusRequest";
        }
    }

    /**
     *  Message to tell heartbeat how many files to expect as part of the firmware download package.
     */
    public class ExpectedUpdateFilesMessage : BaseMessage
    {
        /// <summary>
        /// Defaults to 0 unless set.
        /// </summary>
        public int Count;
        public ExpectedUpdateFilesMessage()
        {
            Type = "ExpectedUpdateFiles";
        }
    }
    #endregion
}
