/*
 * Shows a version label whenever the object is enabled: the player version when the engine's
 * API_Table asks for manual versioning, otherwise a build number read from the "Build" resource,
 * loaded asynchronously and written in Request_completed.
 */
using UnityEngine;
using UnityEngine.UI;
public class DisplayBuild : MonoBehaviour
{
    public GameObject EngineGO;
    public Text txtVersion;

    void OnEnable()
    {
        if (!EngineGO.GetComponent<API_Table>().ManualVersioning)
        {
            var request = Resources.LoadAsync("Build", typeof(BuildScriptableObject));
            request.completed += Request_completed;
        }
        else
        {
            txtVersion.text = "AID Software Version: "+Application.version;
        }
    }

    private void Request_completed(AsyncOperation obj)
    {
        var scriptableBuild = (obj as ResourceRequest)?.asset as BuildScriptableObject;
        // A missing resource, or one that is not a BuildScriptableObject, only logs an error and
        // leaves the label unchanged.
        if (scriptableBuild == null)
        {
            Debug.LogError("Build scriptable object not found in resources directory! Check build log for errors!");
            return;
        }

        txtVersion.text = "AID Software Version: "+scriptableBuild.BuildNumber;
    }
}
