/*
 * Caps the frame rate at 60 and shows a frame-rate figure in the attached Text roughly once per
 * second.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPScount : MonoBehaviour
{
    private Text UI;

    private float FPS;
    private float T;
    private int Frames;
    private string Resolution;
    private string NewFrams;

    private float hight;
    private float width;

    private void Awake()
    {
        // Set in Awake so the cap applies before the first frame.
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        UI = GetComponent<Text>();

        hight = Screen.height;
        width = Screen.width;

        Resolution = width + "x" + hight;
        Check_FPS();      
    }

    void Update()
    {
        T += Time.deltaTime;

        // The timer is set back to 0 rather than reduced by 1, so the interval drifts slightly
        // past one second.
        if (T > 1)
        {
            Check_FPS();

            T = 0;
        }
    }

    private void Check_FPS()
    {
        // Taken from the current frame alone, not averaged over the second; a 0.02 second frame
        // reads 50.
        FPS = 1 / Time.deltaTime;
        Frames = Mathf.FloorToInt(FPS);
        NewFrams = string.Format("{0000}", Frames);
        UI.text =  NewFrams;
        
    }


}
