using System.Collections.Generic;

namespace Apogee.Settings
{
    /// <summary>
    /// The APOGEE's calibration settings, as the device reports them and as the wizard sends them back.
    /// -9999 marks a value that has not been received yet.
    /// </summary>
    public class ApogeeSettings
    {
        public int PixelGrayscaleMin = -9999;
        public int PixelGrayscaleMax = -9999;
        public float DistancePerPixelX;
        public float DistancePerPixelY;
        public float DistancePerPixelXCam0;
        public float DistancePerPixelYCam0;
        public float CameraHeight;
        public int AOIStartPoint0X;
        public int AOIStartPoint0Y;
        public int AOIStartPoint1X;
        public int AOIStartPoint1Y;
        public List<int> Gain = new List<int> { -9999, -9999 };
        public List<float> DeviceOffsetsCam0 = new List<float> { -9999f, -9999f, -9999f };
        public List<float> DeviceOffsetsCam1 = new List<float> { -9999f, -9999f, -9999f };
        public List<float> RotationOffsetsCam0 = new List<float> { -9999f, -9999f, -9999f };
        public List<float> RotationOffsetsCam1 = new List<float> { -9999f, -9999f, -9999f };
        public List<List<List<int>>> TriggerGrayscales = new List<List<List<int>>>();
        public List<List<List<int>>> PuttingTriggerGrayscales = new List<List<List<int>>>();
        public List<List<List<int>>> DynamicGrayscales = new List<List<List<int>>>();
        public bool SetInternalCameraAngles;
    }
}
