/*
 * Marks a candidate placement slot: overlapping an existing piece or blocked cell hides the slot,
 * while the movable piece entering records this slot on the controller for Create_Peice.
 */
using UnityEngine;

public class Check_Peice : MonoBehaviour
{
    public Track_Controller tc;
    void OnTriggerEnter(Collider other)
    {
        Debug.Log(other.gameObject.tag);
        if (other.gameObject.tag == "track_peice" || other.gameObject.tag == "blockedCell")
        {
            gameObject.SetActive(false);
        }
        else if (other.gameObject.tag == "movable_peice")
        {
            tc.moveablePeice_scr.Change_Color(false);
            tc.currCheckPeice = gameObject;
            tc.isValidPeice = true;
        }
    }

    /// <summary>
    /// Only the color is reverted; currCheckPeice and isValidPeice stay set after the movable piece
    /// leaves.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "movable_peice")
        {
            tc.moveablePeice_scr.Change_Color(true);
        }
    }
}
