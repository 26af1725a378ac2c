/*
 * Fetches the driving-school video list from the web API level by level, 1 through 8, and keeps
 * local copies of each entry's English and Danish .mp4 in separate folders. Each successful level
 * response adds entries to dsVideos and requests the next level. After level 8, Load_URLs builds
 * parallel title and URL lists and the English check starts. A check scans its folder and
 * downloads the first missing title, and the download coroutine calls the check again after
 * saving, so files arrive one at a time. Danish starts once English is complete.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class Videos_DrivingSchool : MonoBehaviour
{
    public bool isEnglishDownloaded, isDanishDownloaded;
    public List<DrivingSchool_Video> dsVideos=new List<DrivingSchool_Video>();
    string urlPrefix = "https://admin.videoportal.example/";

    List<string> enVideoTitles = new List<string>();
    List<string> enVideoURLs = new List<string>();
    string folderNameEN;
    List<string> enNewVideoTitles = new List<string>();

    List<string> enVidsDownloadedTitle = new List<string>();
    List<string> enVidsDownloadedPath = new List<string>();

    List<string> dkVideoTitles = new List<string>();
    List<string> dkVideoURLs = new List<string>();
    string folderNameDK;
    List<string> dkNewVideoTitles = new List<string>();

    List<string> dkVidsDownloadedTitle = new List<string>();
    List<string> dkVidsDownloadedPath = new List<string>();
    string folderPath;
    /// <summary>
    /// The level currently requested, from 1 to 8. It is also stamped on each entry built from that
    /// level's response.
    /// </summary>
    int lvlCount;

    bool isUrlLoaded;

    private void Awake()
    {
        folderNameEN = "/videosDrivingSchool/en";
        folderNameDK = "/videosDrivingSchool/dk";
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

    public void CheckDrivingSchoolVideos()
    {
        Debug.Log("<color=yellow>Checking DrivingSchool Videos</color>");
        isUrlLoaded = false;
        dsVideos.Clear();
        // Levels are requested one after another from 1, each only after the previous response
        // succeeded. A failed call or a non-success status stops the sequence, so Load_URLs does
        // not run for this check.
        lvlCount = 1;

        Communication.InfoControl.webAPIServives.DrivingSchoolVideos_Call(lvlCount, DSV_Success, DSV_Fail);
    }

    private void DSV_Success(string response)
    {
        JSONNode jsonResponse = SimpleJSON.JSON.Parse(response);
        if (jsonResponse["status"].Value == "success")
        {
            foreach (JSONNode data in jsonResponse["data"].Values)
            {
                // int.Parse throws if the id is not a whole number, and the rest of this response
                // is then not processed.
                int dsvID = int.Parse(data["id"].Value);
                string dsvTitle = data["title"].Value;
                string enURL = data["url_en"].Value;
                string dkURL = data["url_dn"].Value;
                string enText = data["video_text_en"].Value;
                string dkText = data["video_text_dn"].Value;

                DrivingSchool_Video dsVideo = new DrivingSchool_Video();
                dsVideo.id = dsvID;
                dsVideo.level = lvlCount;
                dsVideo.title = dsvTitle;
                // The stored URLs get urlPrefix added in front, while the titles below come from
                // the relative paths without it.
                dsVideo.en_url = urlPrefix + enURL;
                dsVideo.dk_url = urlPrefix + dkURL;
                dsVideo.en_discription=enText;
                dsVideo.dk_discription=dkText;
                dsVideo.en_vTitle = GetTitle(enURL);
                dsVideo.dk_vTitle = GetTitle(dkURL);
                dsVideos.Add(dsVideo);
            }

            // Level 8 is the last one requested. isUrlLoaded stops Load_URLs from running more
            // than once.
            if (lvlCount >= 8)
            {
                Debug.Log("<color=lime>Driving School Videos Completed</color>");
                if (!isUrlLoaded)
                {
                    Load_URLs();
                    isUrlLoaded = true;
                }                    
            }
            else if(lvlCount>0 && lvlCount < 8)
            {
                lvlCount++;
                Communication.InfoControl.webAPIServives.DrivingSchoolVideos_Call(lvlCount, DSV_Success, DSV_Fail);
            }
        }
        else
        {
            Debug.Log("<color=red>No Driving School Videos Available</color> "+ lvlCount.ToString());
        }
    }

    private void DSV_Fail(string resp)
    {
        Debug.Log("<color=red>Driving School Videos Call Fail: </color>" + resp);
    }

    string GetTitle(string url)
    {
        string title = "";

        // Takes the last path segment that contains .mp4. Example: a/b/intro.mp4 gives intro.mp4.
        // A URL with no such segment gives an empty title, which Load_URLs skips.
        string[] arr = url.Split('/');
        for (int i = 0; i < arr.Length; i++)
        {
            if (arr[i].Contains(".mp4"))
            {
                title = arr[i];                
            }
        }
        return title;
    }
    /// <summary>
    /// Builds parallel lists, so index i of a title list belongs to index i of the matching URL
    /// list. Later lookups depend on this. An entry whose URL has no .mp4 file has nothing to
    /// download in that language.
    /// </summary>
    private void Load_URLs()
    {
        enVideoTitles.Clear();
        enVideoURLs.Clear();
        dkVideoTitles.Clear();
        dkVideoURLs.Clear();

        foreach (DrivingSchool_Video dfv in dsVideos)
        {
            if (dfv.en_vTitle != "")
            {
                enVideoTitles.Add(dfv.en_vTitle);
                enVideoURLs.Add(dfv.en_url);
            }

            if (dfv.dk_vTitle != "")
            {
                dkVideoTitles.Add(dfv.dk_vTitle);
                dkVideoURLs.Add(dfv.dk_url);
            }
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
        var fileInfo = info.GetFiles("*.mp4");

        foreach (FileInfo file in fileInfo)
        {
            enVidsDownloadedTitle.Add(file.Name);
            enVidsDownloadedPath.Add(file.FullName);
        }

        if (enVideoTitles.Count > 0)
        {
            // Except keeps list order and drops duplicates, so the first missing title in list
            // order is downloaded first.
            enNewVideoTitles = enVideoTitles.Except(enVidsDownloadedTitle).ToList();
        }

        if (enNewVideoTitles.Count > 0)
        {
            string vTitle = enNewVideoTitles[0];
            // IndexOf finds the first entry with this title. The URL at that same index is used
            // because the two lists are parallel.
            int index = enVideoTitles.IndexOf(vTitle);
            string vURL = enVideoURLs[index];

            Debug.Log(index + " :New Video: " + vTitle + " : " + vURL);
            // Only one download starts per pass. The coroutine calls this method again after
            // writing the file.
            DownloadVideo(true, vTitle, vURL);
        }
        if (enNewVideoTitles.Count == 0)
        {
            isEnglishDownloaded = true;
            Debug.Log("All English Tutorials downloaded");
            // Danish is checked only once no English title is missing.
            Check_DK_DownloadedVideos();
        }
        // Paths are assigned on every pass, so entries gain local paths as their files arrive.
        AssignPaths();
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
        // isDanishDownloaded is set only when every Danish title is already on disk at scan time.
        if (dkNewVideoTitles.Count == 0)
        {
            isDanishDownloaded = true;
            Debug.Log("All Danish Tutorials downloaded");
        }
        AssignPaths();
    }

    #endregion

    private void DownloadVideo(bool isEN,string vTitle, string vURL)
    {
        StartCoroutine(DownloadMainMenuVideos(isEN,vTitle,vURL));
    }

    IEnumerator DownloadMainMenuVideos(bool isEN,string vTitle, string vURL)
    {
        string vFullPathName;

        if (isEN)
        {
            vFullPathName = Application.persistentDataPath + folderNameEN + "/" + vTitle;
        }
        else
        {
            vFullPathName = Application.persistentDataPath + folderNameDK + "/" + vTitle;
        }

        // The title is joined onto the folder path, so IsInsideFolder rejects a title that
        // resolves elsewhere, such as one with ../ in it. The coroutine then ends with no request
        // and no further check.
        string vFolder = Application.persistentDataPath + (isEN ? folderNameEN : folderNameDK);
        if (!IsInsideFolder(vFolder, vFullPathName))
        {
            Debug.Log("Invalid video title: " + vTitle);
            yield break;
        }

        UnityWebRequest uwr = UnityWebRequest.Get(vURL);
        yield return uwr.SendWebRequest();

        // On failure only the error is logged and no further check starts for this language.
        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            System.IO.File.WriteAllBytes(vFullPathName, uwr.downloadHandler.data);

            // Rechecking the same language rescans its folder, so the file just written drops out
            // of the missing list and the next title is fetched.
            if (isEN)
            {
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

            Debug.Log("Downloaded Video Path: " + vFullPathName);
        }
    }

    private static bool IsInsideFolder(string folder, string filePath)
    {
        // Both paths are normalized by GetFullPath, and the base gets exactly one trailing
        // separator. Example: base .../dk is tested as .../dk/, so .../dk2/x.mp4 does not pass.
        // The comparison is ordinal, so letter case matters.
        string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(filePath).StartsWith(basePath, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Matching is by the file name, so an entry gets the path of its own file only.
    /// </summary>
    private void AssignPaths()
    {
        Debug.Log("Assigining Video Paths");

        try
        {
            // GetFileName of a found file is never empty, so an entry with an empty title in a
            // language keeps that language's path unchanged.
            foreach (DrivingSchool_Video dfv in dsVideos)
            {
                string enTitle = dfv.en_vTitle;
                string dkTitle = dfv.dk_vTitle;

                foreach (string vPath in enVidsDownloadedPath)
                {
                    if (Path.GetFileName(vPath) == enTitle)
                    {
                        dfv.en_vPath = vPath;
                    }
                }

                foreach (string vPath in dkVidsDownloadedPath)
                {
                    if (Path.GetFileName(vPath) == dkTitle)
                    {
                        dfv.dk_vPath = vPath;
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
