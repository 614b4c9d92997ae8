namespace Assets.Scripts
{
    /// <summary>
    /// Implicit values count from 0, so inserting a member renumbers later ones.
    /// </summary>
    public enum ProgramState
    {
        ForceUpdate,
        UpdateAvailable,
        Latest,
        Paused,
        Download,
        Downloading,
        Verifying,
        Installing,
        NotDownloadable,
        Repairing,
        Error
    }
}
