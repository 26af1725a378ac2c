/*
 * Shows a pre-race countdown and holds the level's car by setting its controller's IsCrashed, with
 * the controller chosen by the level number in Communication.InfoControl.DS_LVL. Start either
 * shows the countdown and sets IsCrashed, or, in time-trial mode, hides the countdown and clears
 * IsCrashed. Counter_Expire later hides the countdown and clears the flag. Levels 16 to 18 and
 * unlisted numbers change nothing.
 */
using UnityEngine;

public class Countdown_UI : MonoBehaviour
{
    void Start()
    {
        // DS_LVL maps to controllers: 4 to DS_L5, 5 to 7 to DS_L6, 8 to 15 and 22 to GalsaBex, 19 to 21
        // to TR. The matching controller's ins must be live when this Start runs.
        switch (Communication.InfoControl.DS_LVL)
        {
            // Levels 4 and 5 always show the countdown; IsTimeTrial is not checked for them.
            case 4:
                this.gameObject.SetActive(true);
                DS_L5_CarController.ins.IsCrashed = true;
                break;
            case 5:
                this.gameObject.SetActive(true);
                DS_L6_CarController.ins.IsCrashed = true;
                break;
            case 6:
            case 7:
                // In time trial the countdown object switches itself off and the car is free to
                // move at once.
                if (DS_L6_CarController.ins.IsTimeTrial)
                {
                    this.gameObject.SetActive(false);
                    DS_L6_CarController.ins.IsCrashed = false;
                    break;
                }
                else
                {
                    this.gameObject.SetActive(true);
                    DS_L6_CarController.ins.IsCrashed = true;
                    break;
                }
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
                GalsaBexLevels();
                break;
            case 16:
            case 17:
            case 18:
                break;
            case 19:
            case 20:
            case 21:
                TRLevel();
                break;
            case 22:
                Debug.Log("<color=lime>GPE Check</color>");
                // Same logic as GalsaBexLevels, written inline.
                if (GalsaBex_CarController.ins.IsTimeTrial)
                {
                    this.gameObject.SetActive(false);
                    GalsaBex_CarController.ins.IsCrashed = false;
                    break;
                }
                else
                {
                    this.gameObject.SetActive(true);
                    GalsaBex_CarController.ins.IsCrashed = true;
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Used by levels 8 to 15; it makes the same time-trial choice as the DS_L6 branch, but on the
    /// GalsaBex controller.
    /// </summary>
    public void GalsaBexLevels()
    {
        if (GalsaBex_CarController.ins.IsTimeTrial)
        {
            this.gameObject.SetActive(false);
            GalsaBex_CarController.ins.IsCrashed = false;
        }
        else
        {
            this.gameObject.SetActive(true);
            GalsaBex_CarController.ins.IsCrashed = true;
        }
    }
    /// <summary>
    /// Makes the same time-trial choice for levels 19 to 21, on the TR controller.
    /// </summary>
    public void TRLevel()
    {
        if (TR_CarController.ins.IsTimeTrial)
        {
            this.gameObject.SetActive(false);
            TR_CarController.ins.IsCrashed = false;
        }
        else
        {
            this.gameObject.SetActive(true);
            TR_CarController.ins.IsCrashed = true;
        }
    }

    /// <summary>
    /// Ends the countdown: hides this object and releases the car for the same level groups Start
    /// uses. It clears IsCrashed even where Start already left it false, which has no further
    /// effect.
    /// </summary>
    public void Counter_Expire()
    {
        this.gameObject.SetActive(false);
        switch (Communication.InfoControl.DS_LVL)
        {
            case 4:
                DS_L5_CarController.ins.IsCrashed = false;
                // Only level 4 also calls StartBotMove, which ties it to the moment the countdown
                // ends.
                DS_L5_CarController.ins.StartBotMove();
                break;
            case 5:
            case 6:
            case 7:
                DS_L6_CarController.ins.IsCrashed = false;
                break;
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
                GalsaBex_CarController.ins.IsCrashed = false;
                break;
            case 16:
            case 17:
            case 18:
                break;
            case 19:
            case 20:
            case 21:
                TR_CarController.ins.IsCrashed = false;
                break;
            case 22:
                GalsaBex_CarController.ins.IsCrashed = false;
                break;
            default:
                break;
        }
    }
}
