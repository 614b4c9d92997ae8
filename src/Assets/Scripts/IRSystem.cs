/*
 * Shows the state of two IR panels, driven by the two public status flags. Every frame, each panel
 * gets online or offline sprites and colours, and an offline panel wobbles. Warning stays visible
 * unless both panels are online.
 */
using UnityEngine;
using UnityEngine.UI;
using Apogee.Comms;

public class IRSystem : MonoBehaviour
{
    public Color Online = new Color(0.0f, 255.0f, 0.0f, 0.7f);
    public Color Offline = new Color(255.0f, 0.0f, 0.0f, 0.7f);
    public Color Normal = new Color(255.0f, 255.0f, 255.0f, 0.7f);

    public Sprite IR_Online;
    public Sprite IR_Offline;
    public Sprite ThumbsUp;
    public Sprite ThumbsDown;

    public GameObject Warning;

    public bool bPanel1_Status;
    public bool bPanel2_Status;

    public Image IR_Panel_1;
    public Image IR_Panel_2;
    public Image IR_Panel1_Status;
    public Image IR_Panel2_Status;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnEnable()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so flag changes show without a callback, and the offline wobble
        // needs a new rotation each frame.
        CheckIRStatus();
    }

    public void CheckIRStatus()
    {
        if(bPanel1_Status)
        {
            IR_Panel_1.sprite = IR_Online;
            IR_Panel1_Status.sprite = ThumbsUp;
            IR_Panel_1.color = Normal;
            IR_Panel1_Status.color = Online;
            IR_Panel_1.transform.rotation = Quaternion.Euler(0, 0, 0);
            // The warning is hidden only when panel 2 is also online; the panel 2 block makes the
            // same check, so both flags set is the only case that hides it.
            if(bPanel2_Status)
            {
                Warning.SetActive(false);
            }
        }
        else
        {
            IR_Panel_1.sprite = IR_Offline;
            IR_Panel1_Status.sprite = ThumbsDown;
            IR_Panel_1.color = Offline;
            IR_Panel1_Status.color = Offline;
            // Swings about Y between -30 and +30 degrees; sin(Time.time * 5) completes one cycle
            // about every 1.26 seconds (2π/5).
            IR_Panel_1.transform.rotation = Quaternion.Euler(0, 30*Mathf.Sin(Time.time * 5), 0);
            Warning.SetActive(true);
        }

        if(bPanel2_Status)
        {
            IR_Panel_2.sprite = IR_Online;
            IR_Panel2_Status.sprite = ThumbsUp;
            IR_Panel_2.color = Normal;
            IR_Panel2_Status.color = Online;
            IR_Panel_2.transform.rotation = Quaternion.Euler(0, 0, 0);;
            if(bPanel1_Status)
            {
                Warning.SetActive(false);
            }
        }
        else
        {
            IR_Panel_2.sprite = IR_Offline;
            IR_Panel2_Status.sprite = ThumbsDown;
            IR_Panel_2.color = Offline;
            IR_Panel2_Status.color = Offline;
            IR_Panel_2.transform.rotation = Quaternion.Euler(0, 30*Mathf.Sin(Time.time * 5), 0);
            Warning.SetActive(true);
        }
    }
}
