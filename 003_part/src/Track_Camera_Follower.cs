/*
 * Takes the camera's starting world position as an offset in the followed piece's local space, and
 * each LateUpdate eases toward that point with SmoothDamp, so the view turns with each newly
 * followed piece.
 */
using UnityEngine;

public class Track_Camera_Follower : MonoBehaviour
{
    public Transform currPeice;
    public float smoothTime = 0.3f;
    Vector3 velocity = Vector3.zero;
    public Vector3 CameraPosition;
    // Start is called before the first frame update
    void Start()
    {
        CameraPosition = transform.position;
    }

    void LateUpdate()
    {
        if(currPeice != null)
        {
            Vector3 worldPos = currPeice.TransformPoint(CameraPosition);
            transform.position = Vector3.SmoothDamp(transform.position, worldPos, ref velocity, smoothTime);
        }
        
    }
}
