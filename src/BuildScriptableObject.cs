using UnityEngine;

/// <summary>
/// The build number written by the build, loaded from the "Build" resource.
/// </summary>
public class BuildScriptableObject : ScriptableObject
{
    public string BuildNumber;
}
