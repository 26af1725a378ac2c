/*
 * Forwards presses on the left and right mirror buttons to the spectator RPC component and calls
 * BtnMirrorRest when either is released; other names do nothing.
 */
using UnityEngine;

public class L9_InnerButton : MonoBehaviour {

    public string buttonName;
    public L9_SpectatorRPCs spectators;

    private void OnMouseDown()
    {
        if (buttonName == "leftMirror")
        {
            spectators.BtnMirrorLeft();
        }
        else if (buttonName == "rightMirror")
        {
            spectators.BtnMirrorRight();
        }
    }

    private void OnMouseUp()
    {
        if (buttonName == "leftMirror" || buttonName == "rightMirror")
        {
            spectators.BtnMirrorRest();
        }
    }

}
