/*
 * Handles notification data from a server. success parses a JSON list and passes each entry to
 * NotificationCall. NotificationCall skips ids already marked in PlayerPrefs and keeps only
 * entries dated today in UTC. For those it computes the remaining delay split into hours, minutes
 * and seconds, then marks the id as handled. The title, description, time and delay fields are
 * overwritten on each call, so they hold only the last handled entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.PushNotifications;

using SimpleJSON;


public class NotificatonManager : MonoBehaviour
{
  
    string nTitle;
    string nDescription;
    DateTime nDateTime;

    int hours, minuts, seconds;
    async void Start()
    {
        bool IsEditor = Application.isEditor;
       // In the editor Start returns at once; elsewhere it does nothing either.
       if (IsEditor) { return; }
    }

    private void PushNotificationRecieved(Dictionary<string, object> notificationData)
    {
        Debug.Log("Notification received!");

        foreach (KeyValuePair<string, object> item in notificationData)
        {
            Debug.Log(string.Format("Notification data item: {0} - {1}", item.Key, item.Value));
        }
    }


    void success(string resp)
    {
        var JsonData = JSON.Parse(resp);
        // The status must be exactly "Success"; any other value only logs the raw response. Each
        // list entry needs a numeric id, or int.Parse throws.
        if (JsonData["status"].Value == "Success")
        {


            foreach (JSONNode x in JsonData["list"].Values)
            {
                int id = int.Parse(x["id"].Value);
                string title = x["title"].Value;
                string description = x["description"].Value;
                string dateTime = x["date_and_time"].Value;

                NotificationCall(id, title, description, dateTime);

                Debug.Log("date_and_time: " + dateTime);
            }
        }
        else
        {
            Debug.Log("No Notifications: " + resp);
        }
    }

    public void NotificationCall(int id, string title, string description, string dateTime)
    {
        string temp_name = "ns_" + id;
        // A stored 1 under "ns_" plus the id means the entry was already handled; for example, id
        // 12 uses key "ns_12". GetInt gives 0 when the key is absent.
        if (PlayerPrefs.GetInt(temp_name) == 1)
        {
            Debug.Log("Notification with id" + id + " called already");
            return;
        }

        nTitle = title;
        nDescription = description;
        // DateTime.Parse reads the string with the current culture, so the server format has to
        // parse in the device's locale.
        nDateTime = DateTime.Parse(dateTime);
        Debug.Log("Notifications Time: " + nDateTime);

        if (nDateTime.Date != DateTime.UtcNow.Date) { return; }

        Debug.Log("Calling Notifications: " + title);
        // For example, an entry due 15:30:20 at a UTC now of 14:10:05 gives 1 h 20 m 15 s. A past
        // time gives negative parts: hours and minutes clamp to 0, and negative seconds become a
        // random 10 to 59.
        var date = nDateTime - (DateTime.UtcNow);
        hours = date.Hours;
        minuts = date.Minutes;
        seconds = date.Seconds;

        if (hours < 0) { hours = 0; }
        if (minuts < 0) { minuts = 0; }
        if (seconds < 0) { seconds = UnityEngine.Random.Range(10, 60); }

        // The id is marked only after passing the date check, so an entry dated another day is
        // checked again on later calls.
        PlayerPrefs.SetInt(temp_name, 1);
    }

    void androidNotification()
    {
    }

}
