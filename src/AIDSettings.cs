/*
 * Keeps two user choices as static flags and stores them as JSON in AIDSettings.json under
 * Application.persistentDataPath. LoadSettingsFile copies the file's values into the flags, and
 * SaveSettingsFile writes the current flags back. To change a choice, a caller sets the flag and
 * then saves.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The user's AID choices, kept in AIDSettings.json under the persistent data path.
/// </summary>
public static class AIDSettings
{
    public static bool bHideIntroVideo = false;
    public static bool bHideFWUpdateAvailableMessage = false;

    /// <summary>
    /// The JSON shape on disk. Its field names become the keys, so renaming one means an existing
    /// file no longer fills that flag.
    /// </summary>
    class SettingsFile
    {
        public bool HideIntroVideo;
        public bool HideFWUpdateAvailableMessage;
    }

    static string SettingsFilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "AIDSettings.json"); }
    }

    public static void LoadSettingsFile()
    {
        // With no file, both flags keep their current values, which start as false.
        if (!File.Exists(SettingsFilePath))
        {
            return;
        }
        try
        {
            // A malformed file throws inside the try and is only logged. An empty file
            // deserializes to null, so the next line throws and lands in the same catch. Either
            // way the flags stay as they were.
            SettingsFile settings = JsonConvert.DeserializeObject<SettingsFile>(File.ReadAllText(SettingsFilePath));
            bHideIntroVideo = settings.HideIntroVideo;
            bHideFWUpdateAvailableMessage = settings.HideFWUpdateAvailableMessage;
        }
        catch (Exception e)
        {
            Debug.Log("Failed to read AID settings file. Exception: " + e.Message);
        }
    }

    public static void SaveSettingsFile()
    {
        SettingsFile settings = new SettingsFile
        {
            HideIntroVideo = bHideIntroVideo,
            HideFWUpdateAvailableMessage = bHideFWUpdateAvailableMessage
        };
        // Rewrites the whole file from both flags. Write failures are not caught here and reach
        // the caller.
        File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(settings));
    }
}
