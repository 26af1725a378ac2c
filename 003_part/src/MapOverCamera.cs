/*
 * Switches between a car camera and an overhead map camera, and pans the map camera while more
 * than one finger is on the screen. Awake stores the first instance in the static ins field.
 * Update records a start point when the last-read touch begins. On each move, MouseDrag turns the
 * screen offset into a world offset and moves the map camera against the drag at a fixed height.
 */
using UnityEngine;

public class MapOverCamera : MonoBehaviour
{
    public static MapOverCamera ins;
    public GameObject CarCamera;
    public GameObject MapOver_Camera;

    private Vector3 hit_position = Vector3.zero;
    private Vector3 current_position = Vector3.zero;
    private Vector3 camera_position = Vector3.zero;
    float z = 0f;
    private void Awake() {
        if(ins == null)
        {
            ins = this;
        }
    }

    public void SwitchCamera(bool IsMapCamera) {
        if (IsMapCamera)
        {
            CarCamera.SetActive(false);
            // The map camera copies the rotation of the car controller's CP_Outer, so the overhead
            // view faces the same way as the car.
            MapOver_Camera.transform.rotation = CarController.ins.CP_Outer.transform.rotation;
            MapOver_Camera.SetActive(true);
        }
        else {
            MapOver_Camera.SetActive(false);
            CarCamera.SetActive(true);
        }
    }
    Touch touch;
    // Update is called once per frame
    void Update() {

            if (Input.touchCount > 1)
            {
                // Only the last touch in the list is kept, and its phase drives the pan, but the
                // screen positions are read from Input.mousePosition.
                for (int i = 0; i < Input.touchCount; i++)
                {
                    touch = Input.GetTouch(i);
                }

                if (touch.phase == TouchPhase.Began)
                {
                    hit_position = Input.mousePosition;
                    // The pan origin is this object's position, while MouseDrag moves
                    // MapOver_Camera, so each drag is measured from where this object stands.
                    camera_position = transform.position;
                }
                if (touch.phase == TouchPhase.Moved)
                {
                    current_position = Input.mousePosition;
                    MouseDrag();
                }
            }
        }
   
    void MouseDrag()
    {
        // Both screen points use the camera's height as their z depth, so ScreenToWorldPoint
        // projects them at that distance from the camera.
        current_position.z = hit_position.z = camera_position.y;
 
        Vector3 direction = Camera.main.ScreenToWorldPoint(current_position) - Camera.main.ScreenToWorldPoint(hit_position);
 
        // Since everything is relative, we invert the camera's direction.
        direction *= -40;
 
        // The world offset is scaled by -40, so a 0.1 offset along x moves the camera by -4 along
        // x.
        Vector3 position = camera_position + direction;

        // The height is pinned at 2 whatever y the calculation gives.
        MapOver_Camera.transform.position = new Vector3(position.x, 2f, position.z);
    }
}
