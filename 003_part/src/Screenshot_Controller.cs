/*
 * Cycles a showcase through scene layouts with the 1 key, takes screenshots with the 0 key, and
 * keeps a slider in step with a video shown in the first layout. The slider also seeks the video,
 * and the drag flag set by the pointer handlers stops the timed update from overwriting the slider
 * during a drag.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class Screenshot_Controller : MonoBehaviour
{
    [SerializeField] private GameObject environmentObj;
    [SerializeField] private GameObject videoObj;
    [SerializeField] private GameObject[] sceneObjects;

    [Space(10)]
    [SerializeField] private string prefix = "screenshot";
    [SerializeField] private float maxDoubleTapTime = 0.30f;
    private float lastTapTime;

    /// <summary>
    /// Index of the layout SceneSwitch shows next; it runs from 0 to 3, so sceneObjects needs at
    /// least four entries.
    /// </summary>
    private int count;
    [SerializeField] private Slider slider;
    private VideoPlayer videoPlayer;
    [SerializeField] private bool isDraggingSlider;

    private void Start()
    {
        count = 0;
        SceneSwitch();
        videoPlayer = videoObj.GetComponent<VideoPlayer>();
        // The slider range is the clip length in seconds, so a slider value maps straight onto
        // video time.
        slider.maxValue = (float)videoPlayer.clip.length;

        // Syncs the slider once a second, starting one second after Start, rather than every
        // frame.
        InvokeRepeating("SliderUpdate", 1, 1);
    }
    void SliderUpdate()
    {
        // Does Update Slider Value or Not
        if (!isDraggingSlider && videoPlayer.isPlaying)
        {
            slider.value = (float)videoPlayer.time;
        }
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            ScreenShot_Call();
        }
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            SceneSwitch();
        }
    }

    public void OnSliderValueChanged()
    {
        //On Slider Value change
        videoPlayer.time = slider.value;
    }
    public void OnPointerDownSlider()
    {
        //Detect DI Click On Slider
        isDraggingSlider = true;
    }
    public void OnPointerUpSlider()
    {
        //Detect DI on Slider
        isDraggingSlider = false;
    }

    public void SceneSwitch() 
    {
        foreach (GameObject child in sceneObjects)
        {
            child.SetActive(false);
        }
        sceneObjects[count].SetActive(true);
        // Layout 0 is the video view; every other layout shows the environment instead.
        if (count == 0)
        {
            environmentObj.SetActive(false);
            videoObj.SetActive(true);
        }
        else 
        {
            environmentObj.SetActive(true);
            videoObj.SetActive(false);
        }
        count++;
        // Example: after layout 3 is shown, count becomes 4 and wraps to 0, so the next switch
        // shows layout 0 again.
        if(count > 3) 
        {
            count = 0;
        }
    }

    public void ScreenShot_Call()
    {
        string folderName = "Recordings/";
        if (!Directory.Exists(folderName))
        {
            Directory.CreateDirectory(folderName);
        }

        string fileName = prefix + "_" + System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".png";
        ScreenCapture.CaptureScreenshot(Path.Combine(folderName, fileName));
        Debug.Log(folderName + fileName);
    }
}
