/*
 * Downloads a video from vURL into the app's persistent data folder and plays the saved file
 * through the assigned VideoPlayer.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.IO;
using UnityEngine.Networking;

public class VideoManager : MonoBehaviour
{
    public string vURL;
    public VideoPlayer videoPlayer;

    // Start is called before the first frame update
    void Start()
    {
        string folderName = Application.persistentDataPath + "/ds_video";
        if (!Directory.Exists(folderName))
        {
            Directory.CreateDirectory(folderName);
        }
        StartCoroutine(DownloadVideo());
    }

    IEnumerator DownloadVideo() 
    {
        string temp = Application.persistentDataPath + "/ds_video/" + "test";
        // Every download writes to the same test.mp4, replacing the previous file.
        string folderName = temp + ".mp4";
        UnityWebRequest uwr = UnityWebRequest.Get(vURL);
        yield return uwr.SendWebRequest();

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            File.WriteAllBytes(folderName, uwr.downloadHandler.data);
        }
        // This log and PlayVideo run whether or not the download succeeded; when it fails, nothing
        // is written to the path first.
        Debug.Log("Saved File Here: " + folderName);
        PlayVideo(folderName);
    }

    void PlayVideo(string vName) 
    {
        // A local file path is passed as the URL source.
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = vName;
        videoPlayer.Play();
    }
}
