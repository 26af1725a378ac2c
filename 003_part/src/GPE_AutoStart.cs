/*
 * Two seconds after each enable, logs a race start and fires the OnTrackComplete event.
 */
using UnityEngine;
using UnityEngine.Events;

public class GPE_AutoStart : MonoBehaviour
{
    public UnityEvent OnTrackComplete;

    private void OnEnable()
    {
        Invoke("StartRace", 2f);
    }
    void StartRace()
    {
        Debug.Log("Starting the Race!!!");
        OnTrackComplete.Invoke();
    }


}
