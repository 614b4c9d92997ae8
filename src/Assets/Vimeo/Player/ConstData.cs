namespace Vimeo.Player
{
    /// <summary>
    /// Each value is the pixel height; Adaptive is 0 and so the default.
    /// </summary>
    public enum StreamingResolution
    {
        Adaptive = 0,
        x360p = 360,
        x540p = 540,
        x720p_HD = 720,
        x1080p_FHD = 1080,
        x1440p_QHD = 1440,
        x2160p_4K = 2160
    }

    public enum VideoPlayerType{
        UnityPlayer,
    }
}
