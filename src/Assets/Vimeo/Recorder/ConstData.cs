namespace Vimeo.Recorder
{
    public enum VideoInputType
    {
        Screen,
        Camera,
        Camera360,
        RenderTexture
    }

    public enum RenderMode360
    {
        Stereo,
        Mono
    }

    public enum LinkType
    {
        VideoPage,
        ReviewPage
    }

    public enum Camera360Type
    {
        MainCamera
    }

    public enum CameraType
    {
        MainCamera
    }

    public enum EncoderType
    {
        AVProMovieCapture,
        MediaEncoder
    }

    /// <summary>
    /// Implicit values start at 0, so x16_9 is the default.
    /// </summary>
    public enum AspectRatio
    {
        x16_9,
        x16_10,
        x19_10,
        x5_4,
        x4_3
    }

    /// <summary>
    /// Named sizes equal their pixel height; Window is 0 and so the default.
    /// </summary>
    public enum Resolution
    {
        Window = 0,
        x360p = 360,
        x540p = 540,
        x720p_HD = 720,
        x1080p_FHD = 1080,
        x1440p_QHD = 1440,
        x2160p_4K = 2160
    }

    public enum RecordMode
    {
        Manual,
        Duration
    }
}
