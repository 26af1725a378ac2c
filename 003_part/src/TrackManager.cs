/*
 * Rebuilds a saved track from a TrackInfo and turns the current track back into one for saving.
 * LoadTrack instantiates a prefab for each recognized token name, collects sector camera points,
 * turns sector pieces until their probe points are clear, and numbers each piece through a
 * settings component. SaveTrackInfo builds a TrackInfo from the children of the scene object named
 * Track and sends it through the web API service. The response handler then stores the returned
 * track id and, on the master client, publishes it as a room property.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
public class TrackManager : MonoBehaviour
{
    public List<GameObject> sectorCameraPoints = new List<GameObject>();
    public static TrackManager ins;
    [SerializeField]
    GameObject pitObject, tribuneObj, laneObject, sectorObject;

    public bool shouldSave = true;
    void Start()
    {
        if (ins == null)
        {
            ins = this;
        }

        
    }
   

    public void LoadTrack(TrackInfo trackInfo)
    {
        sectorCameraPoints.Clear();


        GameObject track = GameObject.Find("Track");
        track.transform.localScale = new Vector3(1, 1, 1); //because lane prefabs dont have scale 1
        // Piece numbers start at 1 and advance only for recognized names; for tokens pit, unknown
        // and lane, the pit piece gets 1 and the lane piece gets 2.
        int loopCount = 1;
        foreach (TrackToken tt in trackInfo.track_tokens)
        {
            Debug.Log("Loadding Track Peices: "+ tt.name+" : "+tt.position);

            GameObject t = null;

            if (tt.name == "pitPiece")
            {
                t = Instantiate(pitObject, tt.position, tt.rotation);
                // The tribune is parented and aligned while inactive, then activated, so it is
                // enabled only once it matches the pit piece's pose.
                GameObject tribune = Instantiate(tribuneObj);
                tribune.SetActive(false);
                tribune.transform.parent = t.transform;
                tribune.transform.position = t.transform.position;
                tribune.transform.rotation = t.transform.rotation;
                tribune.SetActive(true);
                
            }
            else if (tt.name == "lane_piece")
            {
               t = Instantiate(laneObject, tt.position, tt.rotation);

            }
            else if (tt.name == "sectorPiece")
            {
                t = Instantiate(sectorObject, tt.position, tt.rotation);
                // Sector prefabs must have a direct child named camPos, otherwise this line
                // throws.
                GameObject camPoint = t.transform.Find("camPos").gameObject;
                sectorCameraPoints.Add(camPoint);
                AdjustSectorAngle(t);
            }
            if (t != null)
            {
                // At level 22 the piece gets a GPE_TrackPieceSettings and skips SetPeice;
                // otherwise a TrackPieceSettings is added and given the Track object and the token
                // position.
                if(Communication.InfoControl.DS_LVL == 22)
                {
                    t.AddComponent<GPE_TrackPieceSettings>().pieceNumber = loopCount++;

                } else
                {
                    t.AddComponent<TrackPieceSettings>().pieceNumber = loopCount++;
                    t.GetComponent<TrackPieceSettings>().SetPeice(track, tt.position);
                }

                
            }
        }
    }

    /// <summary>
    /// Takes up to three 60-degree yaw steps so that neither probe point overlaps a collider tagged
    /// wp. p2 is tested only when p1 is clear, and the loop stops once both are clear; if all three
    /// tests fail, the piece ends up turned by 180 degrees.
    /// </summary>
    void AdjustSectorAngle(GameObject sectObj)
    {
        GameObject p1 = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject p2 = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject;

        for (int i = 0; i < 3; i++)
        {
            bool invalidPos = false;
            var cols = (Physics.OverlapSphere(p1.transform.position, 0.005f));
            Debug.Log("Cols: "+cols.Length);
            foreach (var item in cols)
            {
                if (item.tag == "wp")
                {
                    invalidPos = true;
                    break;
                }
            }
            
            if(invalidPos)
            {
                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);
            }
            else
            {
                cols = (Physics.OverlapSphere(p2.transform.position, 0.005f));
                Debug.Log("Cols2: " + cols.Length);
                foreach (var item in cols)
                {
                    if (item.tag == "wp")
                    {
                        invalidPos = true;
                        break;
                    }
                }

                if (invalidPos == false)
                    break;

                sectObj.transform.eulerAngles += new Vector3(0, 60, 0);

            }
        }


    }
    public void SaveTrackInfo()
    {
        if (!shouldSave)
            return;
        TrackInfo trackInfo = MakeTrackInfo();
        string trackInfoJSON = JsonUtility.ToJson(trackInfo);
        Debug.Log("Saving Track: " + trackInfoJSON);
        Communication.InfoControl.webAPIServives.SaveMyTrack(trackInfo, HandleSaveTrackResponse);
    }

    public TrackInfo MakeTrackInfo()
    {
        GameObject trackObj = GameObject.Find("Track");
        
        
        TrackInfo trackInfo = new TrackInfo();
        trackInfo.level = Communication.InfoControl.DS_LVL + 1;

        foreach (Transform t in trackObj.transform)
        {
            // Children tagged Moveable are skipped, and the (Clone) suffix is removed, so
            // lane_piece(Clone) is saved as lane_piece, the name LoadTrack checks.
            if(t.tag != "Moveable")
            {
                string peiceName = t.name.Replace("(Clone)","");
                trackInfo.AddToken(peiceName, t.position, t.rotation);
                Debug.Log(""+peiceName + " : Pos: " + t.position);
            }
        }

        trackInfo.track_length = trackObj.transform.childCount;
        trackInfo.other_player = "";
        trackInfo.no_player = 2;
        

        return trackInfo;
    }

    public void HandleSaveTrackResponse(string response)
    {

        JSONNode simpple = JSON.Parse(response);
        // Expects a track_id field that parses as an int; int.Parse throws otherwise, before
        // anything is stored.
        Communication.InfoControl.trackID = int.Parse(simpple["track_id"].Value);
        Communication.InfoControl.gameSequence.trackID = Communication.InfoControl.trackID;
        //sendTrackToOtherPlayr

        try
        {
            // Any exception from the Photon calls is only logged, and by then the track id is
            // already stored locally.
            if (Photon.Pun.PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                // The room's property table is changed in place, then submitted so that other
                // clients receive the id.
                Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties["C2"] = Communication.InfoControl.trackID;
                Photon.Pun.PhotonNetwork.CurrentRoom.SetCustomProperties(Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties);
            }
        } catch(System.Exception e)
        {
            Debug.Log(e.StackTrace);
        }
    }
}

[System.Serializable]
public class TrackInfo
{
    public int level;
    public int track_length;
    public void AddToken(string tokenName, Vector3 tokenPos, Quaternion tokenRot)
    {
        track_tokens.Add(new TrackToken(tokenName, tokenPos, tokenRot));
    }
    public string other_player= "";
    public int no_player = 1;

    public List<TrackToken> track_tokens = new List<TrackToken>();

}
[System.Serializable]
public class TrackInfoReceiver
{
    public int track_id;
    public List<TrackToken> track_tokens = new List<TrackToken>();

}


[System.Serializable]
public class TrackToken
{
    public string name;
    public Vector3 position;
    public Quaternion rotation;
    public float angle;

    public TrackToken(string n, Vector3 p, Quaternion r)
    {
        this.name = n;
        this.position = p;
        this.rotation = r;
        // Caches the yaw in degrees at construction, so later changes to rotation do not update
        // angle.
        angle = rotation.eulerAngles.y;
    }

   

}
