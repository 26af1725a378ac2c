/*
 * Unity component that calls Init from Start and then again every three seconds until
 * isFirebaseReady is set. The flag is set only when the dependency check reports Available, and
 * uncaught exceptions are then reported as fatal to Crashlytics. The public methods log an
 * analytics login event or raise test exceptions, and call Init again while Firebase is not ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;

public class FirebaseCrashlyticsController : MonoBehaviour {

    public bool isFirebaseReady;

    private void Start()
    {
        StartCoroutine(CheckFirebaseInit());
    }

    private IEnumerator CheckFirebaseInit()
    {
        Init();
        yield return new WaitForSeconds(3);
        // Each retry calls Init again even if an earlier check has not finished, because the flag
        // is set later from the task continuation.
        if (!isFirebaseReady) StartCoroutine(CheckFirebaseInit());
    }

    private void Init()
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            if (task.Result == DependencyStatus.Available)
            {
                Crashlytics.ReportUncaughtExceptionsAsFatal = true;
                isFirebaseReady = true;
            }
        }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
    }

    public void FirebaseAnalytics_LogEvents()
    {
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
    }

    public void ButtonTest_throwException()
    {
        if(isFirebaseReady)
        throw new System.Exception("ButtonTest_throwException(): test exception please ignore");

        else Init();
    }

    public void ButtonTest_CrashLog()
    {
        if (isFirebaseReady)
        {
            try
            {
                // Caught at once, so this exception never leaves the method.
                throw new System.Exception("ButtonTest_CrashLog(): test exception please ignore");

            }
            catch (Exception)
            {
                return;
            }
        }

        else Init();
        
    }

}
