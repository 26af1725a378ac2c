/*
 * Holds one tournament's ID and title, loads its rooms from the web API into RoomsID and
 * RoomsName, which share indexes, and then tells the owning panel to search them again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static Communication;
using SimpleJSON;


public class GPE_SpectatorTorunamentInfo : MonoBehaviour
{
    public GPE_SpectatorTicket_Panel pSrc;
    public int tID;               // GPE tournamentID
    public List<int> RoomsID = new List<int>();               // GPE room IDs
    public string tTitle;
    public List<string> RoomsName = new List<string>(); 

    public void GetRooms()
    {
        InfoControl.webAPIServives.GPE_Room_Call(tID, success, fail);
    }

    void success(string resp)
    {
        JSONNode data = JSON.Parse(resp);

        if (data["status"].Value == "success")
        {
            // Entries are appended and never cleared, so a second GetRooms lists every room twice.
            foreach (JSONNode o in data["data"].Values)
            {
                RoomsID.Add(int.Parse(o["id"].Value));
                RoomsName.Add(o["title"].Value);
            }
            // pSrc must be set before GetRooms, because the reply calls back into it.
            pSrc.roomServiceCall();
        }
        else
        {
            Debug.Log("Status: " + data["status"].Value + " , Messages: " + data["messages"].Value);
        }
    }

    void fail(string resp)
    {
        Debug.Log("GPE Rooms Call Fail: " + resp);
    }
}
