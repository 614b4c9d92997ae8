using UnityEngine;
using Apogee.Comms;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Video;
using System.Collections;

public class EntryPoint : MonoBehaviour
{
    private GameObject EntryPointGO;
    private static ApogeeComms apogeeComms;

    private float fDeltaTime;
    private float fCurrentTime;
    private float fLastTime;

    /////////////////////////////////////
    // Teacher Splash Screen Stuff
    public VideoPlayer SplashVideo;
    /////////////////////////////////////


    void Awake()
    {
        // Update installLocation file so it can be used later if needed
        string installLocationFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace("Roaming", "LocalLow/"), "QualeLin/Apogee Intelligent Dashboard/AIDLocationData.json");
        // Application.dataPath is the player's Data folder. "/../" reaches the folder holding the
        // .exe on Windows, and "/../../" climbs out of the app bundle's Contents folder on macOS.
        // On other platforms the path is left unchanged.
        string exeFullPath = Application.dataPath;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
            exeFullPath += "/../"; // path to .exe location
        else if (Application.platform == RuntimePlatform.OSXPlayer)
            exeFullPath += "/../../";
        
        // The location file is written the same way whether or not it exists. Write failures are
        // swallowed so startup continues.
        if (File.Exists(installLocationFilepath))
        {
            try {
                InstallLocation installLocation = new InstallLocation() {Location = exeFullPath};
                File.WriteAllText(installLocationFilepath, JsonConvert.SerializeObject(installLocation));
            }
            catch (Exception) {}
        }
        else {
            try {
                InstallLocation installLocation = new InstallLocation() {Location = exeFullPath};
                File.WriteAllText(installLocationFilepath, JsonConvert.SerializeObject(installLocation));
            }
            catch (Exception) {}
        }
        AIDSettings.LoadSettingsFile();

        // Preventing the EntryPoint gameObject from destroying on scene transition
        DontDestroyOnLoad(gameObject);
        // When the splash video reaches its end, LoadScene loads build index 1.
        SplashVideo.loopPointReached += LoadScene;
    }

    // Teacher Splash Screen Stuff
    public IEnumerator PlaySplashVideo()
    {
        yield return new WaitForSeconds(6f);
    }

    private void LoadScene(UnityEngine.Video.VideoPlayer vp)
    {
        SceneManager.LoadScene(1);
    }


    void Start()
    {
        EntryPointGO = GameObject.Find("EntryPoint");
        // apogeeComms is static and shared by all instances, so it is looked up only while still
        // unset.
        if (apogeeComms == null)
        {
            apogeeComms = EntryPointGO.GetComponent<ApogeeComms>();
        }

        // Turn off Arm just in case it starts up still on on accident
        apogeeComms.Disarm();

        // DateTime.Now.Millisecond is the 0–999 millisecond part of the current second, not an
        // elapsed time.
        fCurrentTime = DateTime.Now.Millisecond;
    }

    private void OnDestroy()
    {
        // The object survives scene loads, so this runs only when it is destroyed explicitly or
        // the application quits.
        UnityEngine.Object.Destroy(apogeeComms);
    }

    // Update is called once per frame
    void Update()
    {
    }
}
