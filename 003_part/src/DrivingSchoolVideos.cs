/*
 * Plays the driving-school video that matches the current level in a VideoPlayer and shows its
 * description text. On enable it takes the shared video list from Communication.InfoControl, picks
 * the entry whose level equals level, and plays it. If the list is still empty, it asks
 * videos_DrivingSchool to fetch the list and tries again once entries appear. Each time playback
 * reaches its end, the same video is started again, so it loops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class DrivingSchoolVideos : MonoBehaviour
{
    [SerializeField] Videos_DrivingSchool videos_DrivingSchool;
    [SerializeField] List<DrivingSchool_Video> all_DSVideos = new List<DrivingSchool_Video>();
    [SerializeField] DrivingSchool_Video finalVid;
    public int level;

    [SerializeField] string videoURL;
    [SerializeField] string infoText;
    public Text InformationText;

    public VideoPlayer vp;

    #region OnEnable Custom
    void OnEnable()
    {

        Init();

        CheckURL_Final();
    }

    #endregion

    #region Private Method

    void Init()
    {
        videos_DrivingSchool = Communication.InfoControl.videos_DrivingSchool;
        // Takes the shared list by reference, so later additions to dsVideos are visible here
        // without calling Init again.
        all_DSVideos = videos_DrivingSchool.dsVideos;

        vp.source = VideoSource.Url;
        vp.loopPointReached += VideoEnded;

        // A driving-school level of 7 selects the level-8 video; any other value keeps level as
        // set in the Inspector.
        if (Communication.InfoControl.DS_LVL == 7)
            level = 8;
    }

    void CheckURL_Final()
    {
        if (all_DSVideos.Count > 0)
        {
            videoURL = "";
            infoText = "";

            // Every match overwrites finalVid, so with duplicate levels the last entry wins; with
            // no match, finalVid keeps its earlier value.
            if (all_DSVideos.Count > 0)
                foreach (var DSVideo in all_DSVideos) 
                    if (DSVideo.level == level)
                        finalVid = DSVideo;

            PlayVideo();
        }
        else
        {
            videos_DrivingSchool.CheckDrivingSchoolVideos();
            StartCoroutine(CheckURL_Later());
        }
    }

    IEnumerator CheckURL_Later()
    {
        // Checks once per frame until the fetch has filled the list, then reads the list again
        // through Init before choosing.
        yield return new WaitUntil(() => videos_DrivingSchool.dsVideos.Count > 0);
        Init();
        CheckURL_Final();
    }

    void VideoEnded(VideoPlayer vp)
    {
        PlayVideo();
    }

    void PlayVideo()
    {
        // A level of zero or less skips the language branch, so videoURL and infoText stay as they
        // are, which after CheckURL_Final means empty.
        if (finalVid.level > 0)
        {
            if (Communication.InfoControl.IsEnglish)
            {
                infoText = finalVid.en_discription;

                // Once the language's videos are downloaded, en_vPath is used; otherwise en_url is
                // used.
                if (videos_DrivingSchool.isEnglishDownloaded)
                    videoURL = finalVid.en_vPath;
                else
                    videoURL = finalVid.en_url;
            }
            else
            {
               infoText = finalVid.dk_discription;

                if (videos_DrivingSchool.isDanishDownloaded)
                    videoURL = finalVid.dk_vPath;
                else
                    videoURL = finalVid.dk_url;
            }
        }

        Debug.Log("DrivingSchool Video: isEN: " + Communication.InfoControl.IsEnglish + ", URL: " + videoURL);

        InformationText.text = infoText;
        vp.url = videoURL;
        vp.playbackSpeed = 1;
        vp.Play();
    }

    #endregion
}
