/*
 * Receives Photon RPCs for track building. Only Initialize acts, and only when gameMode is 1: it
 * parses trackInfo as JSON into a TrackInfo and logs how many track_tokens it holds.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;

public class L9_Spectator_TrackBuilding : MonoBehaviour
{
    public PhotonView pv;

    [Header("Track Parts")]
    [SerializeField] GameObject trackObj;
    [SerializeField] GameObject pitModel,sectorModel,laneModel;

    void Start()
    {

    }

    #region RPCs
    /// <summary>
    /// [PunRPC] lets Photon call these by method name, and the sender's arguments must match each
    /// parameter list.
    /// </summary>
    [PunRPC]
    public void Initialize(int gameMode,string trackInfo)
    {
        if(gameMode == 1)
        {
            TrackInfo _trackInfo = JsonUtility.FromJson<TrackInfo>(trackInfo);
            Debug.LogError("Track: " +_trackInfo.track_tokens.Count);
        }
    }

    [PunRPC]
    public void FixPieceRequest(float x, float z, float angle)
    {
    }

    [PunRPC]
    public void PositionTrackPiece(float x, float z,float angle)
    {

    }

    [PunRPC]
    public void PassTurn()
    {
    }
        #endregion
}
