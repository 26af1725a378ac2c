/*
 * Places a new track piece at the slot that the movable piece has validated. Create_Peice copies
 * the slot's pose onto a fresh instance under NewTrack, numbers it and gives it a trigger sphere.
 * It then moves the placement ring onto the new piece, reactivates every ring slot, pushes the
 * movable piece away and points the camera follower at the new piece.
 */
using UnityEngine;

public class Track_Controller : MonoBehaviour
{
    public GameObject mainCamera;
    public GameObject placementRing;
    public GameObject TrackPeice, NewTrack;
    public Moveable_Peice moveablePeice_scr;

    public GameObject currCheckPeice;
    public GameObject CurruntTrackPeice,PreviousTrackPeice;

    public bool isValidPeice = false;

    
    public void Create_Peice()
    {
        if(currCheckPeice != null && isValidPeice == true)
        {
            PreviousTrackPeice = CurruntTrackPeice;
            CurruntTrackPeice = Instantiate(TrackPeice, transform.position, transform.rotation);
            CurruntTrackPeice.transform.position = currCheckPeice.transform.position;
            CurruntTrackPeice.transform.rotation = currCheckPeice.transform.rotation;
            CurruntTrackPeice.transform.parent = NewTrack.transform;
            CurruntTrackPeice.AddComponent<TrackPieceSettings>();
            // The number is taken after parenting, so with two existing children the new piece
            // becomes 2, and the first piece becomes 0.
            CurruntTrackPeice.GetComponent<TrackPieceSettings>().pieceNumber = NewTrack.transform.childCount-1;
            CurruntTrackPeice.AddComponent<SphereCollider>();
            CurruntTrackPeice.GetComponent<SphereCollider>().isTrigger = true;
            CurruntTrackPeice.GetComponent<SphereCollider>().radius = 1.44f;
            placementRing.transform.position = CurruntTrackPeice.transform.position;
            placementRing.transform.rotation = CurruntTrackPeice.transform.rotation;
           for (int i=0; i< placementRing.transform.childCount; i++)
            {
                // Reactivates slots that Check_Peice hid on overlap, so each one enters triggers
                // again at the ring's new pose.
                placementRing.transform.GetChild(i).gameObject.SetActive(true);
            }
            moveablePeice_scr.Reset_Position();
            mainCamera.GetComponent<Track_Camera_Follower>().currPeice = (CurruntTrackPeice.transform);
        }
    }
}
