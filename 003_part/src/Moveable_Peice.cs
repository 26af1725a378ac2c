/*
 * Lets the player drag this piece with the mouse onto a grid lane cell. Trigger events keep the
 * overlapped cell in currGridPeice and tint the piece yellow over a cell and red otherwise. On
 * release during the player's turn, that cell goes to TrackBuildingController to create a lane
 * piece.
 */
using UnityEngine;

public class Moveable_Peice : MonoBehaviour
{
    public MeshRenderer ms;
    Vector3 screenPos;
    Vector3 offset;
    public GameObject currGridPeice = null;

    public Transform TrackCamera, StratPos;

    Vector3 initPos;
    // Start is called before the first frame update
    void Start()
    {
        // Start needs a child at index 0 with a MeshRenderer, and Change_Color relies on ms being
        // set here.
        ms = transform.GetChild(0).GetComponent<MeshRenderer>() ;
        ms.material.color = Color.red;

       initPos = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
    }

    public void ResetPos()
    {
        transform.localPosition = initPos;

    }

    public void Change_Position(Transform PiecePos)
    {
       // Snaps over the target with a small x/z nudge at a fixed height of 0.07, ignoring the
       // target's own height.
       transform.position = new Vector3(PiecePos.transform.position.x + 0.005f,0.07f, PiecePos.transform.position.z - 0.005f);
    }
    public void Reset_Position()
    {
        // Moves the piece by a random 1 to 3 units on x and z and lifts it to height 2.
        float x = Random.Range(1f, 3f);
        float y = Random.Range(1f, 3f);
        transform.position = new Vector3(transform.position.x + x, 2f, transform.position.z + y);
    }
    void OnMouseDown()
    {
         screenPos = Camera.main.WorldToScreenPoint(transform.position);
         // The offset keeps the grab point under the cursor, and screenPos.z fixes the depth that
         // OnMouseDrag uses.
         offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
    }

    void OnMouseDrag()
    {
        Vector3 cursorPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);

        transform.position = Camera.main.ScreenToWorldPoint(cursorPos) + offset;
    }

    void OnMouseUp()
    {
        if ((int)TrackBuildingController.turn == (int)TrackBuildingController.Turn.PLAYER && currGridPeice != null)
        {
            Debug.Log("<color=lime> New Lane Peice at </color>" + currGridPeice.name+" turn: "+ TrackBuildingController.turn);
            TrackBuildingController.self.CreatePlayerPeice(currGridPeice);

        }
    }
    public void Change_Color(bool isRed)
    {
        if (isRed)
        {
            ms.material.color = Color.red;
        }
        else
        {
            ms.material.color = Color.yellow;
        }

        // The info text shows only while the piece is red.
        TrackBuildingController.self.Info_Text.SetActive(isRed);
    }
    void OnTriggerEnter(Collider other)
    {

        if (other.tag == "gridLanePiece")
        {
            currGridPeice = other.gameObject;
            Change_Color(false);
        }
        else
        {
            // Any other collider turns the piece red without clearing currGridPeice, so a drop can
            // still use the last cell entered.
            Change_Color(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
       if(other.tag == "gridLanePiece")
        {
            currGridPeice = null;
            Change_Color(true);
        }
    }
}
