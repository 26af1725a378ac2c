/*
 * Routes a track piece's undo to the track-building controller in use: level 20 uses
 * TR_Trackbuilding, level 22 the multiplayer or single-player builder chosen by
 * GPE_MultiplayerController.IsMultiplayerEnabled. Any other level leaves the inherited undo flag
 * as it is and performs no undo.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Communication;

public class GPE_TrackPieceSettings : TrackPieceSettings
{
    protected override bool BuilderUndo()
    {
        if (InfoControl.DS_LVL == 20) {
            undo = TR_Trackbuilding.undo;
        }

        if (InfoControl.DS_LVL == 22) {
            if (GPE_MultiplayerController.IsMultiplayerEnabled) {
                undo = GPE_MultiplayerTrackBuildingController.undo;
            } else {
                undo = TrackBuildingController.undo;
            }
        }
        return undo;
    }

    /// <summary>
    /// The static undo flag is cleared before UndoAt runs; for level 22 the controller is looked up
    /// on the object named "GPE_Scripts".
    /// </summary>
    protected override void UndoAtThisPiece()
    {
        if (InfoControl.DS_LVL == 20) {
            TR_Trackbuilding.undo = false;
            TR_Trackbuilding.self.UndoAt(pieceNumber);
        }
        if (InfoControl.DS_LVL == 22) {
            if (GPE_MultiplayerController.IsMultiplayerEnabled) {
                GPE_MultiplayerTrackBuildingController.undo = false;
                GameObject.Find("GPE_Scripts").GetComponent<GPE_MultiplayerTrackBuildingController>().UndoAt(pieceNumber);
            } else {
                TrackBuildingController.undo = false;
                GameObject.Find("GPE_Scripts").GetComponent<TrackBuildingController>().UndoAt(pieceNumber);
            }
        }
    }
}
