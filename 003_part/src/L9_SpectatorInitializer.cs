/*
 * Sets up a spectator's view of a race. Each frame it turns billboard boards toward the main
 * camera and, until a track has been tried once, reads the room's custom properties to build the
 * track. A positive "C2" fetches track tokens from the web API for TrackManager, while otherwise a
 * non-negative "C4" instantiates a preset prefab whose sectors are inserted and rotated by physics
 * probes. Both paths apply the same scale, position and yaw, then call AfterCreatingTrack, which
 * readies the RPC component, tints time labels and starts placing billboards on boundary tiles
 * after one second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using TMPro;
using static UnityEngine.ParticleSystem;
using System.Linq;
using Renterix;
using PlayerModel;

public class L9_SpectatorInitializer : MonoBehaviour
{
    public GameObject SectorPieceModel;
    public L9_SpectatorRPCs spectatorRPCs;
    public GameObject billBoardObj;
    public List<GameObject> billBoards = new List<GameObject>();
    /// <summary>
    /// Sentinel meaning no billboard has been placed yet; CreateBillBoards checks only its x
    /// component.
    /// </summary>
    Vector3 lastPlacedBillboardPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
    /// <summary>
    /// Keyed by lap, with only lap 1 present. Entries starting with "img" name a texture under
    /// textures/ by the part after the underscore; other entries are shown as text.
    /// </summary>
    Dictionary<int,string[]> billboardTexts = new Dictionary<int, string[]>() {
        {
            1, new string[] {
                "img_cocacola",
                "img_rolex",
                "img_santander",
                "img_hardrock",
              "img_nocco",
                "img_oister"
            }
        }
    };
    private bool shouldLoad = true;
    // Update is called once per frame
    void Update()
    {
        // Runs every frame, even after loading has finished.
        FaceBillboards();
        if (!shouldLoad) return;
        LoadTrack();
    }
    void FaceBillboards()
    {
        foreach(GameObject billboard in billBoards)
        {
            // Each billboard needs an L9_BillboardViewer, which CreateBillBoards adds. Only child
            // 0 is turned, so the board faces the camera while the root stays in place.
            if (!billboard.GetComponent<L9_BillboardViewer>().isMoving)
                billboard.transform.GetChild(0).LookAt(Camera.main.transform.position);
    
        }
    }
    
    private void LoadTrack()
    {
        try
        {
            // The cast throws if the property is missing or not an int, and the catch below then
            // returns to scene 0.
            int trackID = (int)PhotonNetwork.CurrentRoom.CustomProperties["C2"];
			Debug.Log("Track: " + trackID);
            // Cleared before branching, so loading is tried only once. A C2 of zero or less
            // together with a negative C4 leaves no track and is never retried.
            shouldLoad = false;
            if (trackID > 0)
            {
                this.shouldLoad = false;
                LoadTrackWithID(trackID);
            }
            else
            {
                int presetTrackId = (int)PhotonNetwork.CurrentRoom.CustomProperties["C4"];
                if (presetTrackId >= 0)
                {
                    // The preset index is zero-based and prefab names are one-based: a C4 of 0
                    // loads tracks/Track1.
                    GameObject pre = Instantiate(Resources.Load("tracks/Track" + (presetTrackId+1).ToString(), typeof(GameObject)) as GameObject);
                    GameObject trackTrigger = GameObject.Find("Track");
                    // The placeholder "Track" object supplies the position and is destroyed. The
                    // prefab takes over its name so that later lookups of "Track" find the prefab.
                    pre.transform.position = trackTrigger.transform.position;
                    pre.name = "Track";
                    Destroy(trackTrigger);
                    // Sectors and boundary tiles are set up before scaling, so the small probe
                    // radii in AdjustSectorAngle apply at the prefab's original scale.
                    AdjustSectors(pre);
                    CreateBoundary.self.placeBoundaryTiles(pre);
                    pre.transform.localScale = new Vector3(59f, 59f, 59f);
                    pre.transform.position = new Vector3(0f, 0.59f, 0f);
                    pre.transform.eulerAngles = new Vector3(0f, 30f, 0f);
                    this.shouldLoad = false;
                    AfterCreatingTrack();
                }

            }
        }
        catch (Exception e)
        {
            // Any failure here sends the spectator back to scene 0.
            Debug.Log("error loading Track: " + e);
            LoadingScreenManager.LoadScene(0);
        }
    }
    public void LoadTrackWithID(int trackID)
    {
        // Removes the children of the current Track object before the server request. Destroy
        // takes effect at the end of the frame.
        foreach (Transform t in GameObject.Find("Track").transform)
        {
            Destroy(t.gameObject);
        }
        // The success callback receives the raw JSON string and the failure callback receives an
        // error message.
        Communication.InfoControl.webAPIServives.GetTrackWithID(trackID, LoadTrackSuccess, LoadTrackFail);
    }

    private void LoadTrackSuccess(string trackData)
    {
        // An empty reply is ignored. Because shouldLoad is already false, the spectator is then
        // left without a track.
        if (trackData == "") {
            return;
        }
        // The reply must carry a "detail" object. It is re-serialized and parsed by JsonUtility,
        // and only its tokens are copied into a new TrackInfo.
        var tObj = JSON.Parse(trackData);
        TrackInfoReceiver trackInfo = JsonUtility.FromJson<TrackInfoReceiver>(tObj["detail"].ToString());
        Debug.Log(trackInfo.track_tokens.Count);
        TrackInfo trackInfo2 = new TrackInfo();
        trackInfo2.track_tokens = trackInfo.track_tokens;
        TrackManager.ins.LoadTrack(trackInfo2);
        Communication.InfoControl.trackID = trackInfo.track_id;
        GameObject trackTrigger = GameObject.Find("Track");
        // Takes null here, whereas the preset path passes the prefab.
        CreateBoundary.self.placeBoundaryTiles(null);
        trackTrigger.transform.localScale = new Vector3(59f, 59f, 59f);
        trackTrigger.transform.position = new Vector3(0f, 0.59f, 0f);
        trackTrigger.transform.eulerAngles = new Vector3(0f, 30f, 0f);

        AfterCreatingTrack();
    }
    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
    }
    public void AfterCreatingTrack()
    {
        L9_SpectatorRPCs.isRead = true;
        // Asks the master client for the player list only when none is known yet, passing the
        // local actor number.
        if (spectatorRPCs.playerIDs.Count <= 0)
        {
            spectatorRPCs.photonView.RPC("RequestPlayers", PhotonNetwork.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
        }
        // The coroutine waits one second, so the text lookups below finish before any billboard is
        // placed.
        StartCoroutine(CreateBillBoards());
        // Tag lookup finds only objects active at this moment. Child 0 of each found object is
        // tinted yellow.
        spectatorRPCs.SectorRecordText = GameObject.FindGameObjectsWithTag("sector_rec_txt");
        spectatorRPCs.PlayerTimeText = GameObject.FindGameObjectsWithTag("player_time_txt");
        foreach (GameObject time in spectatorRPCs.PlayerTimeText)
        {
            time.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }

        foreach (GameObject time in spectatorRPCs.SectorRecordText)
        {
            time.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.yellow;
        }

    }
    

    /// <summary>
    /// Places the sectors in their location by taking existing ones and replacing.
    /// Not supposed to be used anymore since track is being loaded from server, but I've left this here
    /// in case any old games are created. Should be considered deprecated
    /// </summary>
    public void AdjustSectors(GameObject trackObj)
    {
        Debug.Log("Adjusting Sectors on preloaded track");
        // With 30 children, the first sector goes at index 10. Inserting it shifts the later
        // pieces by one, so the piece originally at index 20 is now at 21, which is what 2*first+1
        // gives.
        int first = trackObj.transform.childCount / 3;

        Transform piece = trackObj.transform.GetChild(first);
        TrackPieceSettings settings = piece.GetComponent<TrackPieceSettings>();
        GameObject sector1Piece = Instantiate(SectorPieceModel, piece.position, piece.rotation, trackObj.transform);
        sector1Piece.transform.SetSiblingIndex(first);
        sector1Piece.AddComponent<TrackPieceSettings>();
        sector1Piece.GetComponent<TrackPieceSettings>().pieceNumber = piece.GetComponent<TrackPieceSettings>().pieceNumber;
        // The piece number moves to the inserted sector piece, and the original piece loses its
        // TrackPieceSettings.
        Destroy(settings);
        GameObject camPos = sector1Piece.transform.Find("camPos").gameObject;
        TrackManager.ins.sectorCameraPoints.Add(camPos);
        // The rotation is zeroed so that AdjustSectorAngle can turn the piece in 60° steps from a
        // known start.
        sector1Piece.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        AdjustSectorAngle(sector1Piece);


        first = (first * 2) + 1;
        piece = trackObj.transform.GetChild(first);
        sector1Piece = Instantiate(SectorPieceModel, piece.position, piece.rotation, trackObj.transform);
        sector1Piece.transform.SetSiblingIndex(first);
        sector1Piece.AddComponent<TrackPieceSettings>();
        sector1Piece.GetComponent<TrackPieceSettings>().pieceNumber = piece.GetComponent<TrackPieceSettings>().pieceNumber;
        Destroy(settings);
        camPos = sector1Piece.transform.Find("camPos").gameObject;
        TrackManager.ins.sectorCameraPoints.Add(camPos);
        sector1Piece.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

        AdjustSectorAngle(sector1Piece);
    }
    /// <summary>
    /// Uses physics to adjust sector angle if we're using a preset track they might not always but placed at a certain angle or completely missing
    /// </summary>
    /// <param name="sectObj"></param>
    public void AdjustSectorAngle(GameObject sectObj)
    {
        // Fixed child paths inside the SectorPieceModel hierarchy; a different prefab layout would
        // break these lookups.
        GameObject wpHit = sectObj.transform.GetChild(0).GetChild(3).GetChild(7).gameObject;
        GameObject wpHit2 = sectObj.transform.GetChild(0).GetChild(3).GetChild(8).gameObject;
        // At most three 60° turns (180° in total). The piece turns while either probe overlaps a
        // "wp" collider, and stops as soon as neither does.
        for (int i = 0; i < 3; i++)
        {
            bool hit = false;
            Collider[] coll = Physics.OverlapSphere(wpHit.transform.position, 0.005f);

            Debug.Log("Cols: " + coll.Length);
            foreach (Collider item in coll)
            {
                if (item.tag == "wp")
                {
                    hit = true;
                    break;
                }
            }
            if (hit)
                sectObj.transform.eulerAngles += new Vector3(0, 60f, 0);
            else
            {
                coll = Physics.OverlapSphere(wpHit2.transform.position, 0.005f);
                Debug.Log("Cols2: " + coll.Length);
                foreach (Collider item in coll)
                {
                    if (item.tag == "wp")
                    {
                        hit = true;
                        break;
                    }
                }
                if (!hit)
                    break;
                sectObj.transform.eulerAngles += new Vector3(0, 60f, 0);
            }
        }


    }

    IEnumerator CreateBillBoards()
    {
        // Delays placement by one second after the track is built.
        yield return new WaitForSeconds(1f);
        int interval = 11;
        GameObject trackObj = GameObject.Find("Track");
        int billInterval = (trackObj.transform.childCount-1) / interval;
        if (billInterval < 1) billInterval = 1;
        
        int pieceNo = 0;
        Debug.Log("Billboards Creation: " + billInterval);
        
        foreach (Transform tile in trackObj.transform)
        {
            // Pit pieces, sector pieces and the bounds object never get billboards.
            if (tile.name.Contains("pitPiece") || tile.name.Contains("sectorPiece") || tile.name == "bounds")
                continue;
            pieceNo++;
            
            // The 1.8 radius is in world units and is measured around each tile's position.
            Collider[] hitColliders = Physics.OverlapSphere(tile.position, 1.8f);
            print(hitColliders.Length);
            foreach (Collider item in hitColliders)
            {
                // Existing billboard colliders are skipped so that they are never mistaken for
                // placement spots.
                if (item.tag == "billboard" || item.tag == "bigbill") continue;
                if (item.tag == "boundry")
                {
                    
                    // The first billboard is placed without checks. Later ones are skipped if they
                    // lie within 0.5 of the last placement or if any billboard is within 0.5 of
                    // the boundary tile.
                    if (lastPlacedBillboardPos.x != float.MaxValue)
                    {
                        if (Vector3.Distance(lastPlacedBillboardPos, item.transform.position) < 0.5f)
                            continue;
                        bool hit = false;
                        Collider[] hitColliders2 = Physics.OverlapSphere(item.transform.position, 0.5f);
                        foreach (Collider item2 in hitColliders2)
                        {
                            if (item2.tag == "billboard")
                            {
                                hit = true;
                                break;
                            }
                        }
                        if (hit)
                            continue;
                    }
                    GameObject newBillBoard = Instantiate(billBoardObj) as GameObject;
                    // Keeps the tile's x and z but uses a fixed height of 0.15.
                    newBillBoard.transform.position = new Vector3(item.transform.position.x, 0.15f, item.transform.position.z);
                    newBillBoard.AddComponent<L9_BillboardViewer>();
                    billBoards.Add(newBillBoard);
                    Debug.Log("Placed on : " + tile.name);
                    lastPlacedBillboardPos = item.transform.position;
                    // Places at most one billboard per tile.
                    break;
                }
            }

        }
        LoadBillBoardTexts(1);
    }
    void LoadBillBoardTexts(int lap)
    {
        int j = 0;
        foreach (GameObject billboard in billBoards)
        {
            // The text list is cycled: with 6 entries, the seventh billboard (j = 6) reuses entry
            // 0.
            int texNo = j % billboardTexts[lap].Length;
            string text =  billboardTexts[lap][texNo];
            if (text.StartsWith("img"))
            {
                try
                {
                    // For example, "img_x" splits into "img" and "x", and the texture is loaded
                    // from textures/x.
                    string[] splits = text.Split("_".ToCharArray());
                    Texture tex = Resources.Load("textures/" + splits[1]) as Texture;

                    GameObject billB = billboard.transform.Find("board/back").gameObject;
                    // The texture goes on the first material, and the color is set to white so the
                    // texture is not tinted. A failure is only logged, which can leave the
                    // billboard partly changed.
                    billB.GetComponent<Renderer>().materials[0].mainTexture = tex; ;
                    billB.GetComponent<Renderer>().materials[0].color = Color.white; ;
                    billboard.transform.Find("board/bbText").GetComponent<TextMesh>().text = "";
                }
                catch (Exception ex)
                {
                    Debug.Log("Error: " + ex);
                }

            }
            else
                billboard.transform.Find("board/bbText").GetComponent<TextMesh>().text = billboardTexts[lap][texNo];
            j++;
        }
    }
    public void BtnMainMenu()
    {
        // Leaves the Photon session and then loads scene 0.
        PhotonNetwork.Disconnect();
        PhotonNetwork.LoadLevel(0);
    }
}
