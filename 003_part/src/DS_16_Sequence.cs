/*
 * Runs a scripted driving tutorial as numbered steps 0 to 20, each a SequenceParams holding the
 * allowed actions, the buttons to highlight, a hint text and an optional Objective counter. The
 * shared index selects the current step: the lookup methods read it, and only SequenceComplete
 * advances it. On each advance, highlights and the objective popup are refreshed. Some steps play
 * a narration clip while the game is almost frozen and then advance themselves. SequenceAction
 * saves a checkpoint or moves the car for certain steps, and LoadFromCheckpoint returns the car to
 * the last saved checkpoint and restarts the current step's objective counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DS_16_Sequence : MonoBehaviour {

    /// <summary>
    /// Current step number. It starts at 0 and SequenceComplete raises it one at a time, up to 20.
    /// </summary>
    int index;
    /// <summary>
    /// Steps keyed by number and filled in Start, so a lookup made before Start runs falls back to
    /// the empty defaults of the Sequence* methods.
    /// </summary>
    Dictionary<int, SequenceParams> sequence = new Dictionary<int, SequenceParams>();

    public GameObject hintPopup;
    public GameObject objectivePopup;
    /// <summary>
    /// Car position, yaw and polygon, saved by SequenceAction at steps 5, 8, 17 and 19 unless
    /// already set in the Inspector.
    /// </summary>
    public Vector3 checkpointPos;
    public float checkPointAngle;
    public GameObject checkPointPolygone;
    /// <summary>
    /// Start polygon and yaw for the second and third track sections, used by SequenceAction at
    /// steps 8 and 19.
    /// </summary>
    public GameObject track2Start;
    public float track2Angle;
    public GameObject track3Start;
    public float track3Angle;
    [Header("Audios")]
    public AudioSource audSrc;
    /// <summary>
    /// Narration clips indexed 0 to 11 in the order of the steps that play them (1, 3, 5, 7, 8, 10,
    /// 11, 12, 14, 16, 18, 19), so the array needs at least 12 entries.
    /// </summary>
    public AudioClip[] clips;
    /// <summary>
    /// True while a narration clip plays. SequenceComplete ignores calls while it is set.
    /// </summary>
    bool InPlaying;

    void Start()
    {
        // Steps with only a hint are narration pages. Steps with actions and glows allow and
        // highlight only the named buttons. Steps 6 and 17 carry an Objective counting repeated
        // moves, and step 20 allows every move.
        sequence.Add(0, new SequenceParams(new string[] { }, new string[] { }, "Please Turn On the Device Volume \n\n Continue"));
        sequence.Add(1, new SequenceParams(new string[] { }, new string[] { }, "Welcome to your racing car, as you can see you have a lot of ways to control your racer with\ndifferent buttons.\nLets start with the five buttons, with arrows on them, in the middle of the screen.\nThe blue button in the center of the screen is the forward button, try pressing it"));
        sequence.Add(2, new SequenceParams(new string[] { "F" }, new string[] { "F" }));
        sequence.Add(3, new SequenceParams(new string[] { }, new string[] { }, "Good job, now try and use the left turn move, which is the yellow arrow button on the left.\nThis button will change your race car's direction diagonally to your chosen side and move that way"));
        sequence.Add(4, new SequenceParams(new string[] { "L2" }, new string[] { "L2" }));
        sequence.Add(5, new SequenceParams(new string[] { }, new string[] { }, "Good job once again, now try to use both moves twice on your own to get a feeling of how they\nwork. Don’t worry if you should fall off you will start right here again."));
        // Objective(2, 2) asks for two forward moves and two turn moves; the lane and gear targets
        // stay at zero.
        sequence.Add(6, new SequenceParams(new string[] { "F", "L1", "L2", "R1", "R2" }, new string[] { }, "", new Objective(2, 2)));
        sequence.Add(7, new SequenceParams(new string[] { }, new string[] { }, "Great driving, now let’s move on to the next part of this course."));
        sequence.Add(8, new SequenceParams(new string[] { }, new string[] { }, "Now it’s time to teach you the last move button: The lane change. This move lets you move one\nfield to the side, and then forward\nTry to use it!"));
        sequence.Add(9, new SequenceParams(new string[] { "R1" }, new string[] { "R1" }));
        sequence.Add(10, new SequenceParams(new string[] { }, new string[] { }, "Good work, lane change is a very useful move especially in connection with the gear, which you\nwill learn now."));
        sequence.Add(11, new SequenceParams(new string[] { }, new string[] { "Gear" }, "The gear is the number in the middle of the dashboard, this number determines the amount of\nhexagons your car will move with each press of a button. You have been driving in gear 1 therefore\nonly been moving one hexagon per move."));
        sequence.Add(12, new SequenceParams(new string[] { }, new string[] { "S", "B" }, "The gear is controlled by the red button on the left, which gears you down, and the green button\non the right, which gears you up.\nBetween each move with an arrow key you can change the gear up or down by one, with a\nmaximum of gear 5.\nTry to gear the car up.."));
        sequence.Add(13, new SequenceParams(new string[] { "S" }, new string[] { "S" }));
        sequence.Add(14, new SequenceParams(new string[] { }, new string[] { }, "Great, now you are in the second gear notice that after you gear up or down you cannot use the\nTurn move and only forward and lane change, try to use your left lane change so you don’t fall of\nthe track.."));
        sequence.Add(15, new SequenceParams(new string[] { "L1" }, new string[] { "L1" }));
        sequence.Add(16, new SequenceParams(new string[] { }, new string[] { }, "Now try to gear up and down a couple of times while using lane change to get a feel for it. Watch\nout for the edge of the track.\n\n• Gear up or down and use lane change 2 times each."));
        // Objective(0, 0, 2, 2) asks for two lane shifts and two gear changes; the zero forward
        // and turn targets count as met.
        sequence.Add(17, new SequenceParams(new string[] { "F", "L1", "L2", "R1", "R2", "S", "B" }, new string[] { }, "", new Objective(0, 0, 2, 2)));
        sequence.Add(18, new SequenceParams(new string[] { }, new string[] { }, "Good job now that you know all the basic movement we will test your skills in a small course."));
        sequence.Add(19, new SequenceParams(new string[] { }, new string[] { }, "Now you will have opportunity to combine and test the skills you have learned so far. Get to the\nend of this little track to complete this tutorial! Don’t worry about falling off, if you do, you will start\nright here so you can try again."));
        sequence.Add(20, new SequenceParams(new string[] { "F", "L1", "L2", "R1", "R2", "S", "B" }, new string[] { }));

        // Glow seqeunce
        foreach (string s in SequenceGlows())
        {
            // Step 0 has no glows, so with the table as written this loop does nothing.
            DS_16_GameController.ins.Activate_Sequence(s);
        }

        // Hint text is written into the popup only here, for step 0; SequenceComplete just hides
        // the popup.
        string hint = SequenceHint();
        if (hint != "")
        {
            hintPopup.SetActive(true);
            // Expects a child path popupWindow/message under hintPopup that holds a UI Text.
            hintPopup.transform.Find("popupWindow/message").GetComponent<Text>().text = hint;
        }
        else
            hintPopup.SetActive(false);
    }

    /// <summary>
    /// Puts the car and its Path object back on the saved checkpoint, with only a yaw rotation, and
    /// resumes the game. It then zeroes the current step's objective counters and redraws the
    /// popup. Example: the checkpoint taken at step 5 is in use once narration moves the index to
    /// 6, so a restart during step 6 shows Objective(2, 2) at 0/2 and 0/2 again.
    /// </summary>
    public void LoadFromCheckpoint()
    {
        // Stays null until SequenceAction reaches step 5 (unless set in the Inspector); until
        // then, a call has no effect.
        if (checkPointPolygone != null)
        {
            DS_16_CarController.ins.CurruntPolygon = checkPointPolygone.transform;
            DS_16_CarController.ins.gameObject.transform.position = checkpointPos;
            DS_16_CarController.ins.gameObject.transform.rotation = Quaternion.Euler(0f, checkPointAngle, 0f);
            DS_16_CarController.ins.Path.transform.position = checkpointPos;
            DS_16_CarController.ins.Path.transform.rotation = Quaternion.Euler(0f, checkPointAngle, 0f);
            DS_16_CarController.ins.ResumeGame();
            // load objective
            Objective o = SequenceObjective();
            if (o != null)
            {
                o.Reset();
                o.UpdateObjectivePopup(objectivePopup);
            }
        }
    }

    void Update () {
		
	}

    /// <summary>
    /// Returns index; SequenceAction uses it to pick its case.
    /// </summary>
    public int CurrentSequenceNumber()
    {
        return index;
    }

    /// <summary>
    /// Hint for the current step, or an empty string when the index has no entry.
    /// </summary>
    public string SequenceHint()
    {
        if (sequence.ContainsKey(index))
        {
            return sequence[index].sequenceHint;
        }
        return "";
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so edits by a caller change the step. An unknown
    /// index gives a new empty list.
    /// </summary>
    public List<string> SequenceActions()
    {
        if (sequence.ContainsKey(index))
        {
            return sequence[index].allowedActions;            
        }
        return new List<string>();
    }

    public List<string> SequenceGlows()
    {
        if (sequence.ContainsKey(index))
        {
            return sequence[index].glows;
        }
        return new List<string>();
    }

    /// <summary>
    /// Null when the step has no objective or the index is unknown, so callers check for null.
    /// </summary>
    public Objective SequenceObjective()
    {
        if (sequence.ContainsKey(index))
        {
            return sequence[index].objective;
        }
        return null;
    }

    /// <summary>
    /// Advances one step and applies it: clears all highlights, lights the new ones, hides the
    /// hint, shows or hides the objective popup, starts narration if the step has a clip, then runs
    /// SequenceAction. Example: called at index 0, the index becomes 1 and clip 0 plays. When the
    /// clip ends, _wait calls this method again, reaching step 2, where the index stays until the
    /// next call.
    /// </summary>
    public void SequenceComplete()
    {
        // Step 20 is the last; later calls leave the index there.
        if (index >= 20)
        {
            // end of sequence
            return;
        }
        // Calls that arrive while a clip plays are dropped, so the index cannot move on until the
        // clip ends.
        if (InPlaying)
        {
            return;
        }
        index++;
        Debug.Log("Sequence Index: " + index);

        // Clears the previous step's highlights before the new step's are lit.
        DS_16_GameController.ins.Glow_Idle();
        foreach (string s in SequenceGlows())
        {
            DS_16_GameController.ins.Activate_Sequence(s);
        }

        hintPopup.SetActive(false);
        // A step with an objective shows its counters as they stand; a step without one hides the
        // popup.
        Objective o = SequenceObjective();
        if (o != null)            
        { 
            o.UpdateObjectivePopup(objectivePopup);
        }
        else
        {
            objectivePopup.SetActive(false);
        }

        // Each narration case plays the next clip in order and starts _wait for its length.
        // StartCoroutine runs _wait up to its first yield at once, so InPlaying is set and time is
        // nearly stopped before SequenceAction below runs.
        switch (index)
        {
            case 1: 
                audSrc.clip = clips[0];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 3:
                audSrc.clip = clips[1];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 5:
                audSrc.clip = clips[2];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 7:
                audSrc.clip = clips[3];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 8:
                audSrc.clip = clips[4];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 10:
                audSrc.clip = clips[5];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 11:
                audSrc.clip = clips[6];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 12:
                audSrc.clip = clips[7];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length)); 
                break;
            case 14:
                audSrc.clip = clips[8];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length));
                break;
            case 16:
                audSrc.clip = clips[9];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length));
                break;
            case 18:
                audSrc.clip = clips[10];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length));
                break;
            case 19:
                audSrc.clip = clips[11];
                audSrc.Play();
                StartCoroutine(_wait(audSrc.clip.length));
                break;
            default: break;
        }

        SequenceAction();
    }

    /// <summary>
    /// Holds the game for the clip's length, then advances. Time.timeScale is set near zero rather
    /// than zero, and WaitForSecondsRealtime counts unscaled seconds, so the frozen scale does not
    /// stretch the wait.
    /// </summary>
    IEnumerator _wait(float waitTime)
    {
        Debug.Log("Waiting : " + waitTime);
        InPlaying = true;
        Time.timeScale = 0.00001f;
        yield return new WaitForSecondsRealtime(waitTime);
        Time.timeScale = 1f;

        // Must be cleared before the SequenceComplete call below; otherwise that call would hit
        // the InPlaying guard and return without advancing.
        InPlaying = false;
        // Uses the same indices as the clip cases in SequenceComplete, so every narration step
        // advances itself when its clip ends. This can chain: for example 7 to 8 to 9, because
        // step 8 has its own clip.
        switch (index)
        {
            case 1:
                SequenceComplete();
                break;
            case 3:
                SequenceComplete();
                break;
            case 5:
                SequenceComplete();
                break;
            case 7:
                SequenceComplete();
                break;
            case 8:
                SequenceComplete();
                break;
            case 10:
                SequenceComplete();
                break;
            case 11:
                SequenceComplete();
                break;
            case 12:
                SequenceComplete();
                break;
            case 14:
                SequenceComplete();
                break;
            case 16:
                SequenceComplete();
                break;
            case 18:
                SequenceComplete();
                break;
            case 19:
                SequenceComplete();
                break;
            default: break;
        }
        Debug.Log("out of Waiting : " + index);
    }

    /// <summary>
    /// Per-step side effects, run after the index has moved. Steps 5 and 17 save the car's current
    /// place as the checkpoint. Steps 8 and 19 first move the car to the next track start (step 8
    /// also turns on the lane-change buttons' parents), then save that start as the checkpoint.
    /// </summary>
    void SequenceAction()
    {
        int idx = CurrentSequenceNumber();
        switch (idx)
        {
            case 5:
                checkpointPos = DS_16_CarController.ins.transform.position;
                checkPointAngle = DS_16_CarController.ins.RotationAngle_WP;
                checkPointPolygone = DS_16_CarController.ins.CurruntPolygon.gameObject;
                break;
            case 8:
                DS_16_CarController.ins.RePositionAt(track2Start, track2Angle);
                DS_16_CarController.ins.Switch_Lan_Left_Btn_L1.transform.parent.gameObject.SetActive(true);
                DS_16_CarController.ins.Switch_Lan_Right_Btn_R1.transform.parent.gameObject.SetActive(true);
                // hack save as checkpoint
                checkpointPos = DS_16_CarController.ins.transform.position;
                checkPointAngle = DS_16_CarController.ins.RotationAngle_WP;
                checkPointPolygone = DS_16_CarController.ins.CurruntPolygon.gameObject;
                break;
            case 17:
                checkpointPos = DS_16_CarController.ins.transform.position;
                checkPointAngle = DS_16_CarController.ins.RotationAngle_WP;
                checkPointPolygone = DS_16_CarController.ins.CurruntPolygon.gameObject;
                break;
            case 19:
                DS_16_CarController.ins.RePositionAt(track3Start, track3Angle);
                // hack save as checkpoint
                checkpointPos = DS_16_CarController.ins.transform.position;
                checkPointAngle = DS_16_CarController.ins.RotationAngle_WP;
                checkPointPolygone = DS_16_CarController.ins.CurruntPolygon.gameObject;
                break;
            default: break;            
        }
    }

}

public class SequenceParams
{
    public List<string> allowedActions;     // actions allowed for this sequence
    public string sequenceHint;             // hint for this sequence
    public List<string> glows;              // name of glows to highlight
    public Objective objective;

    /// <summary>
    /// Copies the arrays into new lists and always appends LeftMirror, RightMirror, ResetMirror and
    /// TV, so those four stay allowed even in steps whose action array is empty.
    /// </summary>
    public SequenceParams(string[] actions, string[] glow, string hint = "", Objective obj = null)
    {
        allowedActions = new List<string>(actions);
        allowedActions.Add("LeftMirror");
        allowedActions.Add("RightMirror");
        allowedActions.Add("ResetMirror");
        allowedActions.Add("TV");
        glows = new List<string>(glow);
        sequenceHint = hint;
        objective = obj;
    }
}

/// <summary>
/// Target counts for each kind of move in a step, plus how many have been used so far.
/// </summary>
public class Objective
{
    public int forward;
    public int turn;
    public int laneShift;
    public int gear;

    public int useForward = 0;
    public int useTurn = 0;
    public int useLane = 0;
    public int useGear = 0;

    public  Objective(int f = 0, int t = 0, int ls = 0, int g = 0)
    {
        forward = f;
        turn = t;
        laneShift = ls;
        gear = g;
        useForward = useTurn = useLane = useGear = 0;
    }

    /// <summary>
    /// True once each counter reaches its target; a target of 0 is met from the start. Example:
    /// Objective(2, 2) is complete after two F actions and two turns (L2 or R2).
    /// </summary>
    public bool IsComplete()
    {
        return forward - useForward <= 0
            && turn - useTurn <= 0
            && laneShift - useLane <= 0
            && gear - useGear <= 0;
    }

    /// <summary>
    /// Counts one action: F as forward, L2/R2 as turn, L1/R1 as lane shift, each capped at its
    /// target, with at most one of these per call. gearChange is counted separately, so one call
    /// can raise both a move counter and the gear counter.
    /// </summary>
    public void ObjectiveAction(string act, bool gearChange = false)
    {
        if (act == "F" && useForward < forward)
        {
            useForward++;
        }
        else if ((act == "L2" || act == "R2") && useTurn < turn)
        {
            useTurn++;
        }
        else if ((act == "L1" || act == "R1") && useLane < laneShift)
        {
            useLane++;
        }
        if (gearChange && useGear < gear)
        {
            useGear++;
        }
    }

    /// <summary>
    /// Rewrites the child msg Text with one used/target line for each nonzero target, in the order
    /// forward, turn, gear, lane, then shows the popup. Example: a fresh Objective(0, 0, 2, 2)
    /// gives "Gear Up or Down: 0/2" then "Use Lane Shift: 0/2".
    /// </summary>
    public void UpdateObjectivePopup(GameObject popup)
    {
        Text txt = popup.transform.Find("msg").GetComponent<Text>();
        txt.text = "";
        if (forward > 0)
            txt.text += "Use Forward Move: " + useForward + "/" + forward + "\n";
        if (turn > 0)
            txt.text += "Use Turn Move: " + useTurn + "/" + turn + "\n";
        if (gear > 0)
            txt.text += "Gear Up or Down: " + useGear + "/" + gear + "\n";
        if (laneShift > 0)
            txt.text += "Use Lane Shift: " + useLane + "/" + laneShift + "\n";
        popup.SetActive(true);
    }

    /// <summary>
    /// Zeroes the counters only; the targets stay.
    /// </summary>
    public void Reset()
    {
        useForward = useTurn = useLane = useGear = 0;
    }
}
