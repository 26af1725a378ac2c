using UnityEngine;

public class L9_BillboardViewer : MonoBehaviour
{ 
    public bool isMoving;
    float speed = 5;
    bool isViewing;

    GameObject bannerObj;
    GameObject cameraObj;

    Vector3 prevPos;
    Quaternion prevRot;

    // Start is called before the first frame update
    void Start()
    {
        bannerObj = transform.GetChild(0).gameObject;
        cameraObj = Camera.main.gameObject;
        prevPos = bannerObj.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (isViewing)
        {
            // Eases toward a point one unit ahead of the camera; at 60 fps it closes about a sixth
            // of the gap each frame.
            bannerObj.transform.position = Vector3.Lerp(bannerObj.transform.position, cameraObj.transform.position + cameraObj.transform.forward, Time.deltaTime * speed * 2);
            bannerObj.transform.LookAt(cameraObj.transform.position);
        }
        else if (isMoving)
        {
            bannerObj.transform.position = Vector3.Lerp(bannerObj.transform.position, prevPos, Time.deltaTime * speed);
            bannerObj.transform.rotation = Quaternion.Lerp(bannerObj.transform.rotation, prevRot, Time.deltaTime * speed);

            // Lerp never quite reaches the target, so treat within 0.05 units as settled and show
            // the last child again.
            if(Vector3.Distance(bannerObj.transform.position, prevPos) < 0.05f)
            {
                isMoving = false;
                bannerObj.transform.GetChild(bannerObj.transform.childCount - 1).gameObject.SetActive(true);
            }
        }
    }
    public void OnMouseDown()
    {
        // Return rotation is captured at a press made while at rest, but the return position is
        // fixed once in Start.
        if (!isMoving)
            prevRot = bannerObj.transform.rotation;
        isViewing = true;
        isMoving = true;
        bannerObj.transform.GetChild(bannerObj.transform.childCount - 1).gameObject.SetActive(false);
    }
    public void OnMouseUp()
    {
        isViewing = false;
    }
}
