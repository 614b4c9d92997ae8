using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary> 
/// Created 06/17/2021.  
/// This script implements a documentation system in the AID software using the Vimeo API, and the VimeoPlayer and VimeoVideoManager prefabs.
///  
/// This script is responsible for:
/// - Allows the user to view a series of predefined videos in the software. The current feature has
///   two custom documents with limited animations. 
/// - This script is responsible for showing these limited animations and their corresponding transcriptions. 
/// </summary> 
public class DocumentationSystem : MonoBehaviour
{
    public GameObject DocumentMaster;
    public GameObject VimeoVideoManager;
    public GameObject Document1;
    public GameObject Document2;
    public GameObject Document3;
    public GameObject AnimationPrompt;
    public GameObject HowToVideoScrollView;
    public GameObject HowToVideoButtonPrefab;
    public GameObject HowToVideoPlayerView;
    public GameObject CloseDocs;
    public GameObject DismissVideoBtn;
    public Vimeo.Player.VimeoPlayer howToVideoPlayer;

    class HowToVideoButtonData
    {
        public int iIndex;
        public string uri;
        public string name;
    }
    List<HowToVideoButtonData> m_howToVideoButtons = new List<HowToVideoButtonData>();
    IEnumerator m_animationPromptDelay;

    void Start()
    {
        // Documents, the close button and the prompt all start hidden before the buttons are
        // built.
        ResetDocs();
        MakeButtonList();

        int iCols = 2;
        // Row count rounds up for odd counts: 5 buttons give (5+1)/2 = 3 rows, and 4 buttons give
        // 2.
        int iRows = (m_howToVideoButtons.Count + 1) / iCols;

        float fColSize = 70;
        float yPos = 200;

        // Iterate through how to videos
        float fOffset = 0;
        // The scroll view is resized only once the rows reach 200 units. For example, 3 rows × 70
        // = 210 sets it to 600 × 210, while 2 rows (140) keep the prefab size.
        if (iRows * fColSize >= yPos)
        {
            double dWidth = 600;
            double dHeight = fColSize * iRows;
            HowToVideoScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2((float)dWidth, (float)dHeight);
        }
        // Iterate through buttons, create them, add to dictionary, add to scrollview
        for (int i = 0; i < m_howToVideoButtons.Count; i++)
        {
            var child = Instantiate(HowToVideoButtonPrefab, HowToVideoScrollView.transform);
            child.GetComponent<HowToVideoButton>().tVideoName.text = m_howToVideoButtons[i].name;
            var button = child.GetComponent<Button>();

            // The index is copied into a local so each listener captures its own value; a for
            // loop's variable is shared across iterations, so capturing i would give every button
            // the final count.
            var index = m_howToVideoButtons[i].iIndex;

            button.onClick.AddListener(() => PlayVideo(index));

            // Even indices go in the left column and odd ones in the right. fOffset advances only
            // after a right-hand button, so both buttons of a row share one Y; indices 2 and 3
            // both move down by 1 × 70.
            if (i % iCols == 0)
            {
                Vector3 vPos = child.transform.localPosition;
                vPos.y += fOffset * -fColSize;
                child.transform.localPosition = vPos;
            }
            else // Right side always has same Y value
            {
                Vector3 vPos = child.transform.localPosition;
                vPos.x += 263; // Second column punched to the right enough to prvent overlap
                vPos.y += fOffset * -fColSize; // Set based on row
                child.transform.localPosition = vPos;

                fOffset++;
            }
        }
    }

    void Update()
    {

    }

    /// <summary>
    /// This runs whenever the folder is opened.
    /// </summary>
    void OnEnable()
    {

    }

    void MakeButtonList()
    {
        int i = 0;
        // iIndex matches the position in both lListOfVideos and m_howToVideoButtons, and PlayVideo
        // relies on that to index the list.
        foreach (var video in API_Table.lListOfVideos)
        {
            HowToVideoButtonData btn_data = new HowToVideoButtonData();
            btn_data.name = video.name;
            btn_data.uri = video.uri;
            btn_data.iIndex = i;

            m_howToVideoButtons.Add(btn_data);
            ++i;
        }
    }

    /// <summary>
    /// This function opens Document 1 within the Documentation folder.
    /// </summary>
    public void OpenDocument1()
    {
        AnimationPrompt.SetActive(false);
        DocumentMaster.SetActive(true);
        Document1.SetActive(true);
        CloseDocs.SetActive(true);
        // The previous prompt timer is stopped so it cannot hide the prompt partway through the
        // timer started for the newly opened document.
        if (m_animationPromptDelay != null)
            StopCoroutine(m_animationPromptDelay);
        StartCoroutine(m_animationPromptDelay = AnimationPromptEnableDelay());
    }
    
    /// <summary>
    /// This function opens Document 2 within the Documentation folder.
    /// </summary>
    public void OpenDocument2()
    {
        AnimationPrompt.SetActive(false);
        DocumentMaster.SetActive(true);
        Document2.SetActive(true);
        CloseDocs.SetActive(true);
        if (m_animationPromptDelay != null)
            StopCoroutine(m_animationPromptDelay);
        StartCoroutine(m_animationPromptDelay = AnimationPromptEnableDelay());
    }
    
    /// <summary>
    /// This function opens document 3 within the documentation folder.
    /// </summary>
    public void OpenDocument3()
    {
        AnimationPrompt.SetActive(false);
        DocumentMaster.SetActive(true);
        Document3.SetActive(true);
        CloseDocs.SetActive(true);
        if (m_animationPromptDelay != null)
            StopCoroutine(m_animationPromptDelay);
        StartCoroutine(m_animationPromptDelay = AnimationPromptEnableDelay());
    }
    
    /// <summary>
    /// This is a co-routine that delays the time that the Animation Prompt is shown. 
    /// </summary>
    public IEnumerator AnimationPromptEnableDelay()
    {
        // The prompt appears 0.5 s after a document opens and hides 3 s after that.
        yield return new WaitForSeconds(0.5f);
        AnimationPrompt.SetActive(true);
        yield return new WaitForSeconds(3f);
        AnimationPrompt.SetActive(false);

    }
    
    /// <summary>
    /// This function resets documentation. 
    /// </summary>
    public void ResetDocs()
    {
        CloseDocs.SetActive(false);
        Document1.SetActive(false);
        Document2.SetActive(false);
        Document3.SetActive(false);
        DocumentMaster.SetActive(false);
        AnimationPrompt.SetActive(false);
    }

    /// <summary>
    /// Play a video from the button list
    /// </summary>
    /// <param name="iIndex"></param>
    public void PlayVideo(int iIndex)
    {
        // iIndex must lie within m_howToVideoButtons; an out-of-range value throws.
        var btn_data = m_howToVideoButtons[iIndex];
        string sVideoUrl = "https://vimeo.com/manage/videos/";
        sVideoUrl += btn_data.uri;
        howToVideoPlayer.vimeoVideoId = sVideoUrl;

        HowToVideoPlayerView.SetActive(true);
        howToVideoPlayer.LoadVideo();
        howToVideoPlayer.Play();
    }

    public void DismissVideo()
    {
        HowToVideoPlayerView.SetActive(false);
    }
}
