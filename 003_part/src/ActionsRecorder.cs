/*
 * Records each move of an AI-driven car on a node grid and posts it to a web service. A caller
 * first runs AvailableValidMoves, which stores the start node, gear and motor status and builds a
 * comma-separated list of moves whose target node is not in aiController.carNodes. SetAction turns
 * the chosen move code into a move name. RecordAction then measures node progress from the stored
 * start node and starts SaveAction to send everything as one form, doing nothing until
 * AvailableValidMoves has set a start node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Communication;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ActionsRecorder : MonoBehaviour
{
    public AIController aiController;
    public string selectedAction;
    public int lastGear;
    public int motorStatus;
    /// <summary>
    /// Start node of the current move, set by AvailableValidMoves and kept after RecordAction, so a
    /// second RecordAction measures again from the same node.
    /// </summary>
    private Node nodeFrom;
    private List<string> availableActions = new List<string>();
    /// <summary>
    /// Comma-joined move list built by AvailableValidMoves; RecordAction clears it after each send,
    /// so recording again without a new AvailableValidMoves sends "none".
    /// </summary>
    private string availActions = "";
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void RecordAction(string actResult) {
		if(nodeFrom == null) {
            return;
        }

        int nodeSteps = -1;
        // The end node is looked up by position with a 0.2 tolerance; if none is found the score
        // stays -1. Example: start node Number 12 and end node Number 15 give a score of 3.
        Node nodeTo = aiController.findNodeWithPosition(transform.position, 0.2f);
		if(nodeTo != null) {
            nodeSteps = nodeTo.Number - nodeFrom.Number;
        }
		
        if(availActions == "") {
            availActions = "none";
        }
		
        // The values are passed as arguments, so clearing availActions on the next line does not
        // change what this request sends.
        StartCoroutine(SaveAction(lastGear, motorStatus, nodeSteps, availActions, selectedAction, actResult));
        availActions = "";
    }

    IEnumerator SaveAction(int gear, int motor, int score, string avail, string performed, string result) {
		string dataURL = "";
    	dataURL = InfoControl.webAPIServives + "/move_data";
		
        WWWForm web_Form = new WWWForm();
        web_Form.AddField("gear", gear);
        web_Form.AddField("motor_status", motor);
        web_Form.AddField("score", score);
        web_Form.AddField("available_actions", avail);
        web_Form.AddField("action_performed", performed);
        web_Form.AddField("result", result);
        
        UnityWebRequest uwr = UnityWebRequest.Post(dataURL, web_Form);
		
        yield return uwr.SendWebRequest();

        DownloadHandler uwrDH = uwr.downloadHandler;
        yield return uwr;
        Debug.Log("Response Code: "+ uwr.responseCode.ToString() + " : <color=teal>move_data :</color>" + uwrDH.text);

        // A failed request is only logged; nothing is retried and the caller is not told.
        if (uwr.result != UnityWebRequest.Result.Success) {
            Debug.LogError(uwrDH.text);
        }

        Debug.Log(uwrDH.text);
	}

    public void AvailableValidMoves(Node currentNode, int Gear, int motorCrashes) {
		lastGear = Gear;
		motorStatus = motorCrashes;
		
		nodeFrom = currentNode;
		availableActions.Clear();
		
		Node neighbour = null;
		Node next = null;

		// Highest gear: forwardUp checks are skipped at this gear and forwardDown checks at gear
		// 0.
		int gN = 5;
			// Straight moves look Gear nodes ahead along the car's heading, then Gear+1 and Gear-1
			// nodes; a move is offered only if that node exists and is not in carNodes.
			neighbour = aiController.neighborAt(currentNode, Gear, transform.eulerAngles.y);
			if(neighbour != null) {
				if(!aiController.carNodes.Contains(neighbour)) {
					availableActions.Add("forward");
				}
			}
			
			if(Gear < gN) {
				neighbour = aiController.neighborAt(currentNode, Gear+1, transform.eulerAngles.y);
				if(neighbour != null) {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardUp");
					}
				}
			}
			
			if(Gear > 0) {
				neighbour = aiController.neighborAt(currentNode, Gear-1, transform.eulerAngles.y);
				if(neighbour != null) {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardDown");
					}
				}
			}
			
			// Turns keep the gear but rotate the heading by 60 degrees either way.
			neighbour = aiController.neighborAt(currentNode, Gear, normalizeAngle(transform.eulerAngles.y + 60.0f));
			if(neighbour != null) {
				if(!aiController.carNodes.Contains(neighbour)) {
					availableActions.Add("right");
				}
			}
			
			neighbour = aiController.neighborAt(currentNode, Gear, normalizeAngle(transform.eulerAngles.y - 60.0f));
            if (neighbour != null) {
                if(!aiController.carNodes.Contains(neighbour)) {
					availableActions.Add("left");
				}
			}
			
			// Diagonals take one step at heading+60 and then go on along the original heading,
			// Gear-1 more nodes for forwardRight, Gear for forwardRightUp and Gear-2 for
			// forwardRightDown. At Gear 3 that is 1+2, 1+3 and 1+1 nodes. When the continuation
			// would be zero or less, the side-step node itself is tested instead. Only the final
			// node is tested against carNodes.
			neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y+60.0f));
            if (neighbour != null) {
				if(Gear > 1) {
					next = aiController.neighborAt(neighbour, Gear-1, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardRight");
						}
					}
				} else {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardRight");
					}
				}
			}
			
			if(Gear < gN) {
				neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y+60.0f));
                if (neighbour != null) {
					next = aiController.neighborAt(neighbour, Gear, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardRightUp");
						}
					}
				}
			}
			
			neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y+60.0f));
			// forwardRightDown is never offered at gear 0.
			if(neighbour != null && Gear > 0) {
				if(Gear > 2) {
					next = aiController.neighborAt(neighbour, Gear-2, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardRightDown");
						}
					}
				} else {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardRightDown");
					}
				}
			}
			
			// Left diagonals mirror the right ones with the heading rotated by -60 degrees.
			neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y-60.0f));
			if(neighbour != null) {
				if(Gear > 1) {
					next = aiController.neighborAt(neighbour, Gear-1, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardLeft");
						}
					}
				} else {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardLeft");
					}
				}
			}
			
			if(Gear < gN) {
				neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y-60.0f));
				if(neighbour != null) {
					next = aiController.neighborAt(neighbour, Gear, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardLeftUp");
						}
					}
				}
			}
			
			neighbour = aiController.neighborAt(currentNode, 1, normalizeAngle(transform.eulerAngles.y-60.0f));
			if(neighbour != null && Gear > 0) {
				if(Gear > 2) {
					next = aiController.neighborAt(neighbour, Gear-2, transform.eulerAngles.y);
					if(next != null) {
						if(!aiController.carNodes.Contains(next)) {
							availableActions.Add("forwardLeftDown");
						}
					}
				} else {
					if(!aiController.carNodes.Contains(neighbour)) {
						availableActions.Add("forwardLeftDown");
					}
				}
			}
		
		availActions = commaString(availableActions);
    }

    /// <summary>
    /// Maps a move code to a move name; L1 and R1 pick the Up, Down or plain diagonal by comparing
    /// gear with prevGear, e.g. L1 with gear 3 after 2 gives forwardLeftUp. An unknown code leaves
    /// selectedAction unchanged.
    /// </summary>
    public void SetAction(string act, int gear, int prevGear) {
        switch(act) {
            case "F":
            selectedAction = "forward";
            break;

            case "L1":
            if(gear == prevGear) {
				selectedAction = "forwardLeft";
			} else if(gear < prevGear) {
				selectedAction = "forwardLeftDown";
			} else if(gear > prevGear) {
				selectedAction = "forwardLeftUp";
			}
            break;

            case "L2":
            selectedAction = "left";
            break;

            case "R1":
            if(gear == prevGear) {
				selectedAction = "forwardRight";
			} else if(gear < prevGear) {
				selectedAction = "forwardRightDown";
			} else if(gear > prevGear) {
				selectedAction = "forwardRightUp";
			}
            break;

            case "R2":
            selectedAction = "right";
            break;
        }
    }

	/// <summary>
	/// Rounds to whole degrees and wraps into 0–360, snapping values above 350 to 0 so a heading
	/// just under 360 matches 0. Examples: -60 gives 300, 359.6 rounds to 360 and wraps to 0, 355
	/// becomes 0. Inputs below -360 would stay negative because C# % keeps the sign; the headings
	/// passed here are never below -60.
	/// </summary>
	private float normalizeAngle(float angle) {
        float angleValue = ((Mathf.Round(angle) + 360.0f) % 360.0f);
		
		if(angleValue > 350.0f) {
			angleValue = 0.0f;
		}
		
		return angleValue;
	}
	
	/// <summary>
	/// Joins with ", " and no trailing separator, e.g. forward and left give "forward, left"; an
	/// empty list gives an empty string, which RecordAction sends as "none".
	/// </summary>
	private string commaString(List<string> list) {
		string val = "";
		foreach(string s in list) {
			if (val != "") {
				val += ", ";
			}
			val += s;
		}
		return val;
	}
}
