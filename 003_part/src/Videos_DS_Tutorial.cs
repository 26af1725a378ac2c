/*
 * Keeps local copies of two Inspector-set lists of tutorial videos, English and Danish, each in
 * its own folder under persistent data. CheckDSVideos copies titles and URLs into parallel lists.
 * The English check then compares them with the .mp4 files on disk and downloads the first missing
 * one, and each successful download rescans and fetches the next. Once nothing English is missing,
 * the Danish folder is handled the same way. AssignPaths then writes the local file paths back
 * into the video entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class Videos_DS_Tutorial : MonoBehaviour
{
    /// <summary>
    /// Reset in Awake and set to true only when a check finds no title missing in that language.
    /// </summary>
    public bool isEnglishDownloaded, isDanishDownloaded;
    string urlPrefix = "https://admin.videoportal.example/video/";

    [Space(10)]
    public List<DS_Tutorial_Video> englishVideos=new List<DS_Tutorial_Video>();
    List<string> enVideoTitles = new List<string>();
    List<string> enVideoURLs = new List<string>();
    string folderNameEN;
    List<string> enNewVideoTitles = new List<string>();

    List<string> enVidsDownloadedTitle = new List<string>();
    public List<string> enVidsDownloadedPath = new List<string>();

    [Space(10)]
    public List<DS_Tutorial_Video> danishVideos=new List<DS_Tutorial_Video>();
    List<string> dkVideoTitles = new List<string>();
    List<string> dkVideoURLs = new List<string>();
    string folderNameDK;
    List<string> dkNewVideoTitles = new List<string>();

    List<string> dkVidsDownloadedTitle = new List<string>();
    public List<string> dkVidsDownloadedPath = new List<string>();
    string folderPath;

    private void Awake()
    {
        folderNameEN = "/videosDSTutorial/en";
        folderNameDK = "/videosDSTutorial/dk";
        // folderPath is shared scratch space for both folders. Each check sets it again before
        // reading it.
        folderPath = Application.persistentDataPath + folderNameEN;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        folderPath = Application.persistentDataPath + folderNameDK;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        isEnglishDownloaded = false;
        isDanishDownloaded = false;
    }

    public void CheckDSVideos()
    {
        Debug.Log("<color=yellow>Checking DS Tutorial Videos</color>");

        enVideoTitles.Clear();
        enVideoURLs.Clear();

        // Title and URL are added at the same index, so enVideoTitles[i] belongs to
        // enVideoURLs[i]. The checks below look up URLs through this index.
        foreach (DS_Tutorial_Video dfv in englishVideos)
        {
            enVideoTitles.Add(dfv.videoTitle);
            enVideoURLs.Add(dfv.videoURL);
        }

        dkVideoTitles.Clear();
        dkVideoURLs.Clear();

        foreach (DS_Tutorial_Video dfv in danishVideos)
        {
            dkVideoTitles.Add(dfv.videoTitle);
            dkVideoURLs.Add(dfv.videoURL);
        }

        CheckDownloadedVideos();
    }

    #region EN-TUTORIALS

    private void CheckDownloadedVideos()
    {
        enNewVideoTitles.Clear();
        enVidsDownloadedTitle.Clear();
        enVidsDownloadedPath.Clear();

        folderPath = Application.persistentDataPath + folderNameEN;
        var info = new DirectoryInfo(folderPath);
        // Only file names are compared. A title counts as downloaded when a file with exactly that
        // name, extension included, is in the folder.
        var fileInfo = info.GetFiles("*.mp4");

        foreach (FileInfo file in fileInfo)
        {
            enVidsDownloadedTitle.Add(file.Name);
            enVidsDownloadedPath.Add(file.FullName);
        }

        if (enVideoTitles.Count > 0)
        {
            // Except keeps the order of enVideoTitles and drops duplicates. Example: titles a.mp4,
            // b.mp4, c.mp4 with only b.mp4 on disk give a.mp4, c.mp4, so a.mp4 is fetched first.
            enNewVideoTitles = enVideoTitles.Except(enVidsDownloadedTitle).ToList();
        }

        if (enNewVideoTitles.Count > 0)
        {
            string vTitle = enNewVideoTitles[0];
            // IndexOf returns the first match, so with duplicate titles the URL of the first one
            // is used.
            int index = enVideoTitles.IndexOf(vTitle);
            string vURL = enVideoURLs[index];

            Debug.Log(index + " :New Video: " + vTitle + " : " + vURL);          
            // Only one download starts per pass. After saving, the coroutine calls this check
            // again, which rescans the folder and picks the next missing title.
            DownloadVideo(true,vTitle, vURL);
        }
        if (enNewVideoTitles.Count == 0)
        {
            isEnglishDownloaded = true;
            Debug.Log("All English Tutorials downloaded");
            // The Danish check runs first so its path list is filled when AssignPaths runs here.
            // It also assigns paths itself once Danish is complete.
            Check_DK_DownloadedVideos();
            AssignPaths();
        }
    }

    #endregion

    #region DK-TUTORIALS

    private void Check_DK_DownloadedVideos()
    {
        dkNewVideoTitles.Clear();
        dkVidsDownloadedTitle.Clear();
        dkVidsDownloadedPath.Clear();

        folderPath = Application.persistentDataPath + folderNameDK;
        var info = new DirectoryInfo(folderPath);
        var fileInfo = info.GetFiles("*.mp4");

        foreach (FileInfo file in fileInfo)
        {
            dkVidsDownloadedTitle.Add(file.Name);
            dkVidsDownloadedPath.Add(file.FullName);
        }

        if (dkVideoTitles.Count > 0)
        {
            dkNewVideoTitles = dkVideoTitles.Except(dkVidsDownloadedTitle).ToList();
        }

        if (dkNewVideoTitles.Count > 0)
        {
            string vTitle = dkNewVideoTitles[0];
            int index = dkVideoTitles.IndexOf(vTitle);
            string vURL = dkVideoURLs[index];

            Debug.Log(index + " :New Video: " + vTitle + " : " + vURL);            
            DownloadVideo(false, vTitle, vURL);
        }
        if (dkNewVideoTitles.Count == 0)
        {
            isDanishDownloaded = true;
            Debug.Log("All Danish Tutorials downloaded");
            AssignPaths();
        }
    }
    #endregion

    private void DownloadVideo(bool isEN, string vTitle, string vURL)
    {
        StartCoroutine(DownloadMainMenuVideos(isEN, vTitle, vURL));
    }

    IEnumerator DownloadMainMenuVideos(bool isEN, string vTitle, string vURL)
    {
        string vFullPathName;

        if (isEN)
        {
            // The file is saved under its title, which is the name the next folder scan compares
            // against.
            vFullPathName = Application.persistentDataPath + folderNameEN + "/" + vTitle;
        }
        else
        {
            vFullPathName = Application.persistentDataPath + folderNameDK + "/" + vTitle;
        }

        UnityWebRequest uwr = UnityWebRequest.Get(vURL);
        yield return uwr.SendWebRequest();

        // On failure only the error is logged and no further check starts. The remaining titles
        // wait for the next CheckDSVideos call.
        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            System.IO.File.WriteAllBytes(vFullPathName, uwr.downloadHandler.data);

            if (isEN)
            {
                // Rechecking rescans the folder, so the file just written drops out of the missing
                // list.
                if (enNewVideoTitles.Count > 0)
                {
                    CheckDownloadedVideos();
                }
            }
            else
            {
                if (dkNewVideoTitles.Count > 0)
                {
                    Check_DK_DownloadedVideos();
                }
            }

            Debug.Log("Downloaded DS Tutorial Video Here: " + vFullPathName);
        }
    }

    private void AssignPaths()
    {
        Debug.Log("Assigining Video Paths");

        try
        {
            foreach (DS_Tutorial_Video dfv in englishVideos)
            {
                foreach (string vPath in enVidsDownloadedPath)
                {
                    // Matching is by substring of the full path. When several paths contain a
                    // title, the last one in the list wins, and entries with no match keep their
                    // earlier videoPath.
                    if (vPath.Contains(dfv.videoTitle))
                    {
                        dfv.videoPath = vPath;
                    }
                }
            }

            foreach (DS_Tutorial_Video dfv in danishVideos)
            {
                foreach (string vPath in dkVidsDownloadedPath)
                {
                    if (vPath.Contains(dfv.videoTitle))
                    {
                        dfv.videoPath = vPath;
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("Path error: " + e);
        }
    }
}
