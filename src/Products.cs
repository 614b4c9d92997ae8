using Assets.Scripts;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Products.cs contains all of the serializable connection
/// 
/// </summary>
public class Products : MonoBehaviour
{
    /// <summary>
    /// Holds the Apogee product record. Nothing in this class assigns it.
    /// </summary>
    public Product Apogee { get; set;}

	// Use this for initialization
	void Start ()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
