/*
 * Saves a timestamped PNG of the screen into a Recordings folder, relative to the working
 * directory, when the 0 key is pressed.
 */
using System;
using System.IO;
using UnityEngine;

public class ScreenShot : MonoBehaviour
{
    [SerializeField] private string prefix = "screenshot";
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            string folderName = "Recordings/";
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            // The time is kept to the second, so two presses within one second give the same name
            // and the later capture replaces the earlier one.
            string fileName = prefix + "_" + System.DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".png";
            ScreenCapture.CaptureScreenshot(Path.Combine(folderName, fileName));
            Debug.Log(folderName + fileName);
        }
    }
}
