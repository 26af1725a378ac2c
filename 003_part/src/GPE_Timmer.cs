/*
 * Counts down to a room's scheduled start plus 120 s and shows the days, hours, minutes or seconds
 * left in TimmerText. Init sets the count, and FixedUpdate lowers it each step. When it runs out,
 * the race starts if at least one player is in the room; otherwise the room is left. Either action
 * runs through _wait after a 2 s pause. check makes that action start only once per Init.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GPE_Timmer : MonoBehaviour
{
    public GPE_Interface ParentScr;
    public Text TimmerText;
    public float timeCounter = 0;

    public bool check;

    public void Init(string roomDate, string roomTime)
    {
        Debug.Log(roomDate + " " + roomTime);
        // The date and time are joined as an ISO-like UTC time with zero seconds, as the join
        // check and the next-heat timer read them.
        DateTime NewRoomTime = System.Convert.ToDateTime(roomDate + "T" + roomTime + ":00");
        Debug.Log("New Date: " + NewRoomTime.ToString());

        TimeSpan difference = NewRoomTime.Subtract(DateTime.UtcNow);
        Debug.Log("TimeSpan: " + difference.ToString());

        // The count runs 120 s past the scheduled time: a room due in 60 s starts at 180.
        timeCounter = (float)difference.TotalSeconds;
        timeCounter += 120;
        check = false;
        TimmerText.text = string.Empty;
    }
    void FixedUpdate()
    {
        // Before Init, timeCounter is 0, so the expiry branch runs from the first step.
        if (timeCounter > 0)
        {
            timeCounter -= Time.deltaTime;
             
            // For example 90061 s is 1 day, 1 h, 1 min and 1 s and shows "01d : 01h : 01m : 01s".
            TimeSpan time = TimeSpan.FromSeconds(timeCounter);

            int days = time.Days;
            int hours = time.Hours;
            int minutes = time.Minutes;
            int seconds = time.Seconds;

            if (days > 0)
            {
                TimmerText.text = string.Format("{0:00}d : {1:00}h : {2:00}m : {3:00}s", days, hours, minutes, seconds);
            }
            else if (hours > 0)
            {
                TimmerText.text = string.Format("{0:00}h : {1:00}m : {2:00}s", hours, minutes, seconds);
            }
            else if (minutes > 0)
            {
                TimmerText.text = string.Format("{0:00}m : {1:00}s", minutes, seconds);
            }
            else
            {
                TimmerText.text = string.Format("{0:00}", seconds);
            }
        }
        else
        {
            // The player count is read on every step after expiry, but only the first step starts
            // a coroutine, so the chosen action is fixed at that moment.
            if (GPE_MultiplayerController.self.totalPlayersInRoom >= 1)
            {
                TimmerText.text = "Starting the Race";
                if (!check)
                {
                    StartCoroutine(_wait(false));
                    check = true;

                }
            }
            else
            {
                TimmerText.text = "Time Over! Closing Room";
                if (!check)
                {
                    StartCoroutine(_wait(true));
                    check = true;                    
                }
            }

        }
    }
    IEnumerator _wait(bool isLeave)
    {
        yield return new WaitForSeconds(2);
        if (isLeave)
            ParentScr.BtnLeaveRoom();
        else
            GPE_MultiplayerController.self.BtnStartGame();
    }
}
