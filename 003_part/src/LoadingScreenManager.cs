/*
 * Runs a two-stage scene switch through a dedicated loading scene at build index 1. The static
 * LoadScene queues a coroutine on Communication.InfoControl that waits until no web API request is
 * in progress, stores the target index in the static sceneToLoad, and opens the loading scene. In
 * the loading scene, Start picks a bar colour and a random pre-fill target, and Update advances
 * the bar each frame. Once the target is reached, Update starts LoadAsync, which begins the real
 * asynchronous load and mirrors its progress on the bar and text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Chat;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using static RenterixPlugin.Model.AnalyticsObject;
using UnityEngine.Networking;
using UnityEngine.Events;

public class LoadingScreenManager : MonoBehaviour
{
    public Color C1, C2, C3;

    public Text ProgressText;
    public Image ProgressImg;

    /// <summary>
    /// Stays -1 until LoadWhenIdle sets it; static so the value survives the scene change into the
    /// loading scene.
    /// </summary>
    public static int sceneToLoad = -1;
    AsyncOperation operation;
    public float progress_amount;
    public float progress_range;

    bool Check;

    public LoadingAnimContoller anim_src;




    /// <summary>
    /// Stores the target index in a static so the loading scene at build index 1 can read it after
    /// it loads. Waits while a web API request is still in progress.
    /// </summary>
    public static void LoadScene(int levelNum)
    {
        Communication.InfoControl.StartCoroutine(LoadWhenIdle(levelNum));
    }

    /// <summary>
    /// Polls once per frame, so the switch is delayed by at least one frame only while a request is
    /// active.
    /// </summary>
    static IEnumerator LoadWhenIdle(int levelNum)
    {
        while (Communication.InfoControl.webAPIServives.inProgress)
            yield return null;
        Application.backgroundLoadingPriority = ThreadPriority.High;
        sceneToLoad = levelNum;
        SceneManager.LoadScene(1);
    }



    void Start()
    {
        // The integer Range excludes its upper bound, so this picks 1, 2 or 3, one per colour.
        switch (Random.Range(1, 4))
        {
            case 1: ProgressImg.color = C1; break;
            case 2: ProgressImg.color = C2; break;
            case 3: ProgressImg.color = C3; break;
        }

        Check = true;
        progress_amount = 0;
        // Sets how far the bar pre-fills before real loading starts; at 0.4 that is 50 frames of
        // 0.008 each.
        progress_range = Random.Range(0.3f, 0.5f);

    }

    void Update()
    {
        if (Check)
        {
            if (progress_amount < progress_range)
            {
                progress_amount += .008f;
                ProgressImg.fillAmount = progress_amount;
                // F0 rounds to a whole percent, so 0.408 shows as "41%".
                ProgressText.text = ((progress_amount) * 100f).ToString("F0") + "%";
            }
            else
            {
                Debug.Log("<== Scene To Load : " + sceneToLoad.ToString() + " ==>");
                StartCoroutine(LoadAsync(sceneToLoad));
                // Clearing the flag keeps LoadAsync from being started again on later frames.
                Check = false;
            }                
        }
    }


    IEnumerator LoadAsync(int levelNum)
    {
        ProgressImg.fillAmount = progress_amount;
        yield return null;


        StartOperation(levelNum);


        // Re-enables activation straight after StartOperation disabled it, so the new scene
        // activates as soon as it finishes loading.
        operation.allowSceneActivation = true;
        float lastProgress = 0f; // So we do not change the UI if we already reached that progress
        while (!operation.isDone)
        {            
            if (!Mathf.Approximately(operation.progress, lastProgress))
            {
                ProgressImg.fillAmount = operation.progress;
                lastProgress = operation.progress;                
                ProgressText.text = ((operation.progress) * 100).ToString("F0") + "%";
            }            
            yield return null;
        }
        ProgressImg.fillAmount = 1;
    }


    void StartOperation(int levelNum)
    {
        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        operation = SceneManager.LoadSceneAsync(levelNum);
        operation.allowSceneActivation = false;
    }



    /// <summary>
    /// Shows the multiplayer loading screen, loads the target scene alongside the current one, and
    /// then unloads the scene given by currutScene_ID.
    /// </summary>
    IEnumerator LoadAditive(int currutScene_ID, int sceneToLoad_ID)
    {
        TR_MultiplayerController.self.loadingScreen.SetActive(true);

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneToLoad_ID, LoadSceneMode.Additive);

        while (!operation.isDone)
        {
            yield return null;
        }

        Debug.Log("Scene number: " + sceneToLoad_ID.ToString() + " Loaded");

        SceneManager.UnloadSceneAsync(currutScene_ID);
    }




}
