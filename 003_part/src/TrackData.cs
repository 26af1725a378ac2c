/*
 * Relays speed and angle values to this object and all its children through BroadcastMessage,
 * calling UpdateTrack_Speed or UpdateTrack_Direction on any component that defines them.
 */
using UnityEngine;

public class TrackData : MonoBehaviour
{
    public void UpadeTrackSpeed(float scrollSpeed)
    {
        Debug.Log("UpadeTrack Speed: "+scrollSpeed);
        BroadcastMessage("UpdateTrack_Speed", scrollSpeed);
    }
    public void UpadeTrackRotation(float scrollAngle)
    {
        Debug.Log("UpadeTrack Rotation: " + scrollAngle);
        BroadcastMessage("UpdateTrack_Direction", scrollAngle);
    }
}
