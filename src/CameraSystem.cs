using UnityEngine;
using UnityEngine.UI;

public class CameraSystem : MonoBehaviour
{
    public Sprite Camera_Online; // Sprite for Camera when its online
    public Sprite Camera_Offline; // Sprite for Camera when its offline
    public Sprite Camera_Null; // Sprite for Camera when its not being rendered
    public Sprite ThumbsUp; // Sprite for ThumbsUp
    public Sprite ThumbsDown; // Sprite for ThumbsDown

    public Color Online = new Color(0f, 255f, 0f, .7f); // Color for Green used when state Online
    public Color Offline = new Color(255f, 0f, 0f, .7f); // Color for Red used when state Offline
    public Color Normal = new Color(255f, 255f, 255f, .7f); // Color for White used when state Normal
    public Color StatusNull = new Color(0f, 0f, 0f, 0f); // Color for Black used when state NULL
    public Color CameraNull = new Color(255f, 255f, 255f, .25f); // Color for off white used when state NULL

    public GameObject Warning; // Warning UI 

    // System ON, Left/Right(Camera 1), Right/Left(Camera 2)
    private bool bCamera1_Status; // True = Online - False = Offline
    private bool bCamera2_Status; // True = Online - False = Offline
    private bool bOffsetCamera_Overheating; // Overheat flag of the shown side's offset camera
    private bool bCenterCamera_Overheating; // Overheat flag of the shown side's center camera
    public Image Camera_1; // Left right top camera
    public Image Camera_2; // Left right bottom camera
    public Image Camera1_Status; // Left right top camera status
    public Image Camera2_Status; // Left right bottom camera status

    public GameObject CenterCamera_Overheating; // Warning banner that says center camera is going to overheat soon
    public GameObject OffsetCamera_Overheating;  // Warning banner that says offset camera is going to overheat soon

    private void Start()
    {

    }

    private void OnEnable()
    {
        CenterCamera_Overheating.SetActive(false);
        OffsetCamera_Overheating.SetActive(false);
        PushLogs();
    }

    private void ReadAPIValues()
    {
        if (API_Table.bDualTee && !API_Table.bRightHanded) {
            bCamera1_Status = API_Table.bLeftClubCamera_Init;
            bCamera2_Status = API_Table.bLeftBallCamera_Init;
            bOffsetCamera_Overheating = API_Table.bLeftOffsetCameraOverheating;
            bCenterCamera_Overheating = API_Table.bLeftCenterCameraOverheating;
        }else{
            bCamera1_Status = API_Table.bClubCamera_Init;
            bCamera2_Status = API_Table.bBallCamera_Init;
            bOffsetCamera_Overheating = API_Table.bOffsetCameraOverheating;
            bCenterCamera_Overheating = API_Table.bCenterCameraOverheating;
        }
    }

    private void PushLogs()
    {
        Debug.Log("Center Camera Online: " + API_Table.bClubCamera_Init.ToString());
        Debug.Log("Offset Camera Online: " + API_Table.bBallCamera_Init.ToString());
        Debug.Log("Center Camera Overheat: " + API_Table.bCenterCameraOverheating.ToString());
        Debug.Log("Offset Camera Overheat: " + API_Table.bOffsetCameraOverheating.ToString());         
        if(API_Table.bDualTee) {
            Debug.Log("Center Camera Online: " + API_Table.bLeftClubCamera_Init.ToString());
            Debug.Log("Offset Camera Online: " + API_Table.bLeftBallCamera_Init.ToString());
            Debug.Log("Center Camera Overheat: " + API_Table.bLeftCenterCameraOverheating.ToString());
            Debug.Log("Offset Camera Overheat: " + API_Table.bLeftOffsetCameraOverheating.ToString());
        }
    }

    private void Update()
    {
        if (!API_Table.bSystemOnline) {
            Camera_1.sprite = Camera_Null;
            Camera1_Status.sprite = null;
            Camera_1.color = CameraNull;
            Camera1_Status.color = StatusNull;

            Camera_2.sprite = Camera_Null;
            Camera2_Status.sprite = null;
            Camera_2.color = CameraNull;
            Camera2_Status.color = StatusNull;

            Warning.SetActive(false);
        }else{
            // Read from API
            ReadAPIValues();
            CheckCameraStatus();
        }
    }

    public void CheckCameraStatus()
    {
        // Top Camera Left/Right
        if (bCamera1_Status) // Online
        {
            Camera_1.sprite = Camera_Online;
            Camera1_Status.sprite = ThumbsUp;
            Camera_1.color = Normal;
            Camera1_Status.color = Online;
            Camera_1.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

            // Remove Warning Flag
            if(bCamera2_Status && (bOffsetCamera_Overheating == false || bCenterCamera_Overheating == false)) {
                Warning.SetActive(false);
            }
        } else // Offline 
        {
            Camera_1.sprite = Camera_Offline;
            Camera1_Status.sprite = ThumbsDown;
            Camera_1.color = Normal; 
            Camera1_Status.color = Offline;
            Camera_1.transform.rotation = Quaternion.Euler(0f, 30.0f * Mathf.Sin(Time.time * 5), 0f);

            // Add Warning Flag
            Warning.SetActive(true);
        }

        // Bottom Camera Left/Right
        if (bCamera2_Status) // Online
        {
            Camera_2.sprite = Camera_Online;
            Camera2_Status.sprite = ThumbsUp;
            Camera_2.color = Normal;
            Camera2_Status.color = Online;
            Camera_2.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

            // Remove Warning Flag
            if (bCamera1_Status && (bOffsetCamera_Overheating == false || bCenterCamera_Overheating == false)) {
                Warning.SetActive(false);
            }
        } else // Offline
        {
            Camera_2.sprite = Camera_Offline;
            Camera2_Status.sprite = ThumbsDown;
            Camera_2.color = Normal; 
            Camera2_Status.color = Offline;
            Camera_2.transform.rotation = Quaternion.Euler(0f, 30.0f * Mathf.Sin(Time.time * 5), 0f);

            // Add Warning Flag
            Warning.SetActive(true);
        }

        // Offset Camera Overheat
        if(bOffsetCamera_Overheating == true) {
            Warning.SetActive(true);
            OffsetCamera_Overheating.SetActive(true);
        } else if (bCamera1_Status && bCamera2_Status) {
            OffsetCamera_Overheating.SetActive(false);
        }

        // Center Camera Overheat
        if (bCenterCamera_Overheating == true) {
            Warning.SetActive(true);
            CenterCamera_Overheating.SetActive(true);
        }else if (bCamera1_Status && bCamera2_Status) {
            CenterCamera_Overheating.SetActive(false);
        }
    }
}
