/*
 * Rebuilds a track under the scene object named Track from saved tokens, and turns the current
 * Track children back into tokens sent to a web service. The track id in the reply is stored
 * locally and, on the master client, in the Photon room properties. L10_TrackInfo is the
 * serializable payload; each L10_TrackToken keeps a piece name, position, rotation and the
 * rotation's y angle.
 */
using static Communication;
using static Communication.API_Params;
using Photon.Pun;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public class L10_Bet_TrackManager : MonoBehaviour
{
    public GameObject pitObject, laneObject, sectorObject;
    public bool shouldSave = true;

    public void LoadTrack(L10_TrackInfo trackInfo)
    {
        GameObject parentObj = GameObject.Find("Track");
        // Scale is reset to 1 before pieces are parented, so their world poses are kept as saved.
        parentObj.transform.localScale = new Vector3(1, 1, 1);
        // Numbers pieces from 1 in token order; tokens with an unrecognised name create nothing
        // and take no number.
        int counter = 1;
        foreach (L10_TrackToken token in trackInfo.track_tokens)
        {
            GameObject tempObj = null;
            if (token.name == "pitPiece")
            {
                tempObj = Instantiate(pitObject, token.position, token.rotation);
            }
            else if (token.name == "lane_piece")
            {
                tempObj = Instantiate(laneObject, token.position, token.rotation);
            }
            else if (token.name == "sectorPiece")
            {
                tempObj = Instantiate(sectorObject, token.position, token.rotation);
            }
            if(tempObj != null)
            {
                tempObj.AddComponent<TrackPieceSettings>().pieceNumber = counter++;
                tempObj.transform.SetParent(parentObj.transform);
            }
        }
    }
    public void SaveTrackInfo()
    {
        // With shouldSave off, nothing is sent and no track id is stored.
        if (!shouldSave) { return; }
        L10_TrackInfo trackInfo = MakeTrackInfo();
        InfoControl.webAPIServives.L10_SaveMyTrack(trackInfo, HandleSaveTrackResponse);
    }
    public L10_TrackInfo MakeTrackInfo()
    {
        GameObject parent = GameObject.Find("Track");
        L10_TrackInfo trackInfo = new L10_TrackInfo();
        trackInfo.level = InfoControl.DS_LVL + 1;
        foreach (Transform child in parent.transform)
        {
            if (child.tag != "Moveable")
            {
                // Drops the "(Clone)" suffix Unity appends to instantiated objects, so the saved
                // name is the base object name.
                string chile_name = child.name.Replace("(Clone)", "");
                trackInfo.AddToken(chile_name, child.position, child.rotation);
            }
        }
        // Counts every child, including a Moveable one that got no token.
        trackInfo.track_length = parent.transform.childCount;
        trackInfo.other_player = "";
        trackInfo.no_player = 2;
        return trackInfo;
    }

    public void HandleSaveTrackResponse(string response)
    {
        Debug.Log(response);
        JSONNode json = JSON.Parse(response);
        Communication.InfoControl.trackID = int.Parse(json["track_id"].Value);
        Communication.InfoControl.gameSequence.trackID = Communication.InfoControl.trackID;

        try
        {
            // Only the master client writes the id to room property "C2"; any exception here is
            // logged and the locally stored id is kept.
            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                PhotonNetwork.CurrentRoom.CustomProperties["C2"] = Communication.InfoControl.trackID;
                PhotonNetwork.CurrentRoom.SetCustomProperties(PhotonNetwork.CurrentRoom.CustomProperties);
            }
        } catch (System.Exception e)
        {
            Debug.Log(e.StackTrace);
        }
    }
}

[System.Serializable]
public class L10_TrackInfo
{
    public void AddToken(string tokenName, Vector3 tokenPos, Quaternion tokenRot)
    {
        track_tokens.Add(new L10_TrackToken(tokenName, tokenPos, tokenRot));
    }

    public int level, track_length;
    public string other_player = "";
    public int no_player = 1;
    public List<L10_TrackToken> track_tokens = new List<L10_TrackToken>();
}

[System.Serializable]
public class L10_TrackInfoReceiver
{
    public int track_id;
    public List<L10_TrackToken> track_tokens = new List<L10_TrackToken>();

}

[System.Serializable]
public class L10_TrackToken
{
    public string name;
    public Vector3 position;
    public Quaternion rotation;
    public float angle;

    public L10_TrackToken(string n, Vector3 p, Quaternion r)
    {
        name = n;
        position = p;
        rotation = r;
        // Computed once from the rotation; Unity's eulerAngles.y lies in 0 to 360.
        angle = rotation.eulerAngles.y;
    }
}
