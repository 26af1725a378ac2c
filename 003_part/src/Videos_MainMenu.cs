/*
 * Fetches intro and news video lists from the web API and keeps local copies in the videosMainMenu
 * and videosNews folders under persistent data. The API callback fills parallel title and URL
 * lists and calls CheckDownloadedVideos. That method scans both folders, starts downloads for the
 * first missing news title and the first missing intro title, and sets isDownloaded once no intro
 * title is missing. Each successful download saves its file and may start another check pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class Videos_MainMenu : MonoBehaviour
{
    public bool isDownloaded;
    List<string> videoTitles = new List<string>();
    public List<string> videoURLs = new List<string>();
    string folderName, folderPath;

    List<string> downloadedVideoTitles = new List<string>();
    public List<string> downloadedVideoPath = new List<string>();
    List<string> newVideoTitles = new List<string>();
    string newsFolderName, newsFolderPath;

    List<string> newsVideoTitles = new List<string>();
    public List<string> newsVideoURLs = new List<string>();
    List<string> downloadedNewsVideoTitles = new List<string>();
    public List<string> downloadedNewsVideoPath = new List<string>();
    List<string> newNewsVideoTitles = new List<string>();

    private void Awake()
    {
        folderName = "/videosMainMenu";
        newsFolderName = "/videosNews";
        folderPath = Application.persistentDataPath + folderName;        
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        newsFolderPath = Application.persistentDataPath + newsFolderName;        
        if (!Directory.Exists(newsFolderPath))
        {
            Directory.CreateDirectory(newsFolderPath);
        }
    }

    public void CheckMainMenuVideos()
    {
        Debug.Log("<color=yellow>Checking MainMenu Videos</color>");
        // Every list is cleared before the request, so a failed call leaves them all empty.
        isDownloaded = false;
        videoURLs.Clear();
        videoTitles.Clear();
        newVideoTitles.Clear();
        newsVideoTitles.Clear();
        newsVideoURLs.Clear();

        Communication.InfoControl.webAPIServives.MainMenu_Videos(
         response =>
         {
             SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(response);
             if (jsonResponse["status"].Value == "success")
             {                 
                 foreach (SimpleJSON.JSONNode data in jsonResponse["intro"].Values)
                 {
                     videoTitles.Add(data["title"].Value);
                     videoURLs.Add(data["url"].Value);                     
                 }

                 foreach (SimpleJSON.JSONNode data in jsonResponse["news"].Values)
                 {
                     newsVideoTitles.Add(data["title"].Value);
                     newsVideoURLs.Add(data["url"].Value);
                 }

                 CheckDownloadedVideos();
             }
             else
             {
                 Debug.Log("<color=red>No Main Menu Videos Available</color>");
             }
         },
         response =>
         {
             Debug.Log("<color=red>Main Menu Fail: </color>" + response);
             // On failure the check still runs. With empty title lists nothing is downloaded,
             // isDownloaded becomes true, and the path lists hold whatever .mp4 files are already
             // on disk.
             CheckDownloadedVideos();
         }
         );
    }

    private void CheckDownloadedVideos()
    {
        newNewsVideoTitles.Clear();
        downloadedNewsVideoTitles.Clear();
        downloadedNewsVideoPath.Clear();

        var newsInfo = new DirectoryInfo(newsFolderPath);
        var nfileInfo = newsInfo.GetFiles("*.mp4");

        foreach (FileInfo file in nfileInfo)
        {
            downloadedNewsVideoTitles.Add(file.Name);
            downloadedNewsVideoPath.Add(file.FullName);
        }

        if (newsVideoTitles.Count > 0)
        {
            // Except keeps list order and drops duplicates. IndexOf below maps the first missing
            // title back to its URL through the shared index.
            newNewsVideoTitles = newsVideoTitles.Except(downloadedNewsVideoTitles).ToList();
        }

        if (newNewsVideoTitles.Count > 0)
        {
            string vTitle = newNewsVideoTitles[0];
            int index = newsVideoTitles.IndexOf(vTitle);
            string vURL = newsVideoURLs[index];
            
            Debug.Log(index+" New Video "+vTitle+" : "+vURL);
            // This news download and the intro download below can both start in one pass, so two
            // coroutines may run at once.
            DownloadVideo(vTitle, vURL);
        }
        if (newNewsVideoTitles.Count == 0)
        {
            Debug.Log("All News Videos Downloaded");
        }

        // The intro folder is scanned only after the news part, and both parts run in every pass.
        newVideoTitles.Clear();
        downloadedVideoTitles.Clear();
        downloadedVideoPath.Clear();

        var info = new DirectoryInfo(folderPath);
        var fileInfo = info.GetFiles("*.mp4");

        foreach (FileInfo file in fileInfo)
        {
            downloadedVideoTitles.Add(file.Name);
            downloadedVideoPath.Add(file.FullName);
        }

        if (videoTitles.Count > 0)
        {
            newVideoTitles = videoTitles.Except(downloadedVideoTitles).ToList();
        }

        if (newVideoTitles.Count > 0)
        {
            string vTitle = newVideoTitles[0];
            int index = videoTitles.IndexOf(vTitle);
            string vURL = videoURLs[index];

            Debug.Log(index + " New Video " + vTitle + " : " + vURL);
            DownloadVideo(vTitle, vURL);
        }
        if (newVideoTitles.Count == 0)
        {
            // isDownloaded reflects intro videos only. News titles still missing do not affect it.
            isDownloaded = true;
            Debug.Log("All MainMenu Videos Downloaded");
        }
    }

    private void DownloadVideo(string vTitle, string vURL)
    {
        StartCoroutine(DownloadMainMenuVideos(vTitle, vURL));
    }

    /// <summary>
    /// Saves to the news folder when the title is still a missing news title and the URL is among
    /// the news URLs; otherwise saves to the main-menu folder.
    /// </summary>
    IEnumerator DownloadMainMenuVideos(string vTitle, string vURL)
    {
        // The file name comes from the server, so the full path is checked to be inside the target
        // folder before any request is sent.
        string targetFolder = (newNewsVideoTitles.Contains(vTitle) && newsVideoURLs.Contains(vURL)) ? newsFolderPath : folderPath;
        string vFullPathName = targetFolder + "/" + vTitle;

        if (!IsInsideFolder(targetFolder, vFullPathName))
        {
            Debug.Log("Invalid video title: " + vTitle);
            yield break;
        }

        UnityWebRequest uwr = UnityWebRequest.Get(vURL);
        yield return uwr.SendWebRequest();

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            System.IO.File.WriteAllBytes(vFullPathName, uwr.downloadHandler.data);

            // Another pass runs only while intro titles were missing in the last check. That pass
            // rescans both folders and covers news and intro alike.
            if (newVideoTitles.Count > 0)
            {
                CheckDownloadedVideos();
            }
        }

        Debug.Log("Saved File Here: " + vFullPathName);
    }

    private static bool IsInsideFolder(string folder, string filePath)
    {
        // Both paths are normalized, and the base ends in exactly one separator, so a sibling
        // folder that merely shares a prefix fails the test. Example: a title of ../x.mp4 resolves
        // outside the folder and is rejected. The ordinal comparison makes letter case matter.
        string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(basePath, System.StringComparison.Ordinal);
    }
}
