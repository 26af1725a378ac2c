/*
 * Counts down to a room start time plus 120 s and shows the time left in TimmerText. OnEnable
 * stops the count until Init parses the time and starts it; FixedUpdate then subtracts each step's
 * time and formats what remains, and shows an expiry message once it reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GPE_NextHeatTimmer : MonoBehaviour
{
    public Text TimmerText;
    public float timeCounter = 0;

    public Text JoinText;
    private bool check;
    void OnEnable()
    {
        check = false;
    }

    public void Init(string roomDateTime)
    {
        // Convert.ToDateTime parses with the current culture, and the result is subtracted from
        // UtcNow as is, so the string is read as UTC.
        DateTime NewRoomTime = System.Convert.ToDateTime(roomDateTime);
        Debug.Log("Next Room Time: " + NewRoomTime.ToString());

        TimeSpan difference = NewRoomTime.Subtract(DateTime.UtcNow);
        Debug.Log("TimeSpan: " + difference.ToString());

        timeCounter = (float)difference.TotalSeconds;
        timeCounter += 120;

        TimmerText.text = string.Empty;
        check = true;
    }
    void FixedUpdate()
    {
        if (!check)
            return;
        if (timeCounter > 0)
        {
            timeCounter -= Time.deltaTime;

            TimeSpan time = TimeSpan.FromSeconds(timeCounter);

            float hours = time.Hours;
            float minutes = time.Minutes;
            float seconds = time.Seconds;

            // TimeSpan.Hours runs 0 to 23; for example 3725 s gives "01h : 02m : 05s".
            if (hours > 0)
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
            TimmerText.text = "Room Time Expire";
        }
    }
}
