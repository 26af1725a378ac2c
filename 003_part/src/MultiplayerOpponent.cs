/*
 * Drives one remote player's car: RPC handlers write targetPos and targetAngle, and Update eases
 * the transform toward them each frame while holding the height at 0.04. InitSettings must run
 * after index is set; it builds a screen-space info button on the first Canvas and an optional hex
 * panel parented to the car. Every frame the info box is refilled from the matching Photon
 * player's "pos", "lap", "gear" and "fuel" properties. A strategy-part image can replace the popup
 * for about two seconds. Visibility depends on isVisible, outerHidden, isInnerView and isPit, and
 * the first child's active state stands for all children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class MultiplayerOpponent : MonoBehaviour
{
    /// <summary>
    /// Interpolation rate used by Update: position eases at this rate and rotation at twice it.
    /// </summary>
    private float speed = 3;

    /// <summary>
    /// Photon ActorNumber of the player this car represents; Name and PhotonPlayerRef search by it.
    /// </summary>
    public int index;
    /// <summary>
    /// Seconds since ShowStratPart. It starts at 3, so nothing is shown until ShowStratPart resets
    /// it to 0.
    /// </summary>
    public float stratPartTime = 3f;
    public bool isVisible = true;
    public bool isTimeTrial;

    public Vector3 targetPos;
    public float targetAngle;

    public int gearNumber = 1;
    /// <summary>
    /// Track-wide node count written by the PositionUpdate handler: lap times nodes per lap, plus
    /// the node index.
    /// </summary>
    public int NodeNum;

    public TextMesh OpName;
    public GameObject infoObjRef;
    public GameObject infoHexObj_Ref;
    public GameObject infoObject;
    public GameObject infoHexObj;
    private GameObject infoPopup;
    private GameObject spObject;

    public Sprite stratPartImg;

    public bool isInnerView;

    [Header("For 3 Leader Spectate Mode")]    
    public int Pos_3 = 0;
    [Space(10)]
    public L9_PlayerPos_UI pp_ui_scr;
    public int UI_Position = 0;
    public Color Player_Color;
    public int Currunt_Position;
    public int Total_Players;
    public string Team_Name;
    public string Driver_Name;
    public int Currunt_Lap;
    public int Total_Laps;
    public int Fuel_Left;
    public int tyerType;
    public float Expected_Reward;

    public Color hex_PlayerColor;
    public string hex_PlayerFuel;
    public string hex_PlayerName;
    public string hex_PlayerGear;
    public string hex_PlayerPosition;

    /// <summary>
    /// Set while the car is at a pit waypoint; while it is true, Update leaves the hex panel as it
    /// is.
    /// </summary>
    private bool isPit = false;
    /// <summary>
    /// Set by HideOuter so Update does not show the body again; cleared by ShowOuter and Show.
    /// </summary>
    private bool outerHidden = false;



    [Header("Brake Light")]    
    public GameObject TyerSmoke;

    [Header("Brake Light")]    
    public GameObject brakeLight;

    /// <summary>
    /// Brake-light blinking runs bl_freq on/off cycles of bl_delay each; 5 cycles of 0.1 s on and
    /// 0.1 s off take 1 s.
    /// </summary>
    [SerializeField] private float bl_delay = 0.1f;
    [SerializeField] private int bl_freq = 5;

    void Awake()
    {
        // The first child must carry the TextMesh, and its active state is later used to tell
        // whether the body is shown.
        OpName = transform.GetChild(0).GetComponent<TextMesh>();
        // Setting the targets to the current pose keeps Update from moving the car before any
        // update arrives.
        targetPos = transform.position;
        targetAngle = transform.eulerAngles.y;
    }

    void Start()
    {
        // Init Position Numbers UI
        pp_ui_scr = GameObject.FindGameObjectWithTag("s_pp_ui").GetComponent<L9_PlayerPos_UI>();
        // Requires an object tagged "s_pp_ui" in the scene, and passes the local speed field (3)
        // as speed.
        pp_ui_scr.UpdatePlayer_Data(Player_Color, Team_Name, Driver_Name, Currunt_Position, Currunt_Lap, speed, gearNumber, Fuel_Left, 3);
        
        // Pins the height to 0.04, the same height Update and UpdatePositionImmediate force.
        transform.position = new Vector3(transform.position.x,0.04f,transform.position.z);
        // Needs children named "brakeLight_ON" and "TyerSmoke". Both start hidden and are hidden
        // again whenever ShowHide_CarOuter re-enables all children.
        brakeLight = this.transform.Find("brakeLight_ON").gameObject;
        brakeLight.SetActive(false);

        // ByDefaultClose Tyer s
        TyerSmoke = this.transform.Find("TyerSmoke").gameObject;
        TyerSmoke.SetActive(false);
    }

    public void InitSettings()
    {
        // The info button goes on the first Canvas found rather than under the car, so OnDestroy
        // removes it separately.
        GameObject canvas = GameObject.FindObjectOfType<Canvas>().gameObject;

        if (infoObjRef != null)
        {
            infoObject = Instantiate(infoObjRef, transform.position, Quaternion.identity, canvas.transform);
            infoObject.SetActive(true);

            // Child 0 of the info button is the popup and child 1 the strategy-part holder;
            // UpdateInfoBox relies on both.
            infoPopup = infoObject.transform.GetChild(0).gameObject;
            // Name is resolved here, so index must already be set.
            infoPopup.transform.Find("Text").GetComponent<Text>().text = Name;
            infoObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                infoPopup.SetActive(!infoPopup.activeSelf);
            });

            spObject = infoObject.transform.GetChild(1).gameObject;
        }
        
        //CUSTOM CODE FOR HEX INFO , DOESN'T NEED 2D INFO 
        if (infoHexObj_Ref != null)
        {
            // The hex panel becomes a child of the car, offset -0.25 on local Z and turned 90
            // degrees about X. As a child it is destroyed with the car and toggled by the loops
            // over children.
            GameObject hexInfox = Instantiate(infoHexObj_Ref);
            hexInfox.transform.parent = gameObject.transform;
            hexInfox.GetComponent<RectTransform>().localPosition = new Vector3(0,0,-0.25f);
            hexInfox.GetComponent<RectTransform>().localRotation = Quaternion.Euler(90,0,0);
            hexInfox.SetActive(true);
            infoHexObj = hexInfox;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame covers deltaTime*speed of the remaining gap; at 60 fps that is 3/60 = 5%, so
        // the car slows as it nears the target.
        transform.position = Vector3.Lerp(transform.position, new Vector3(targetPos.x,0.04f,targetPos.z), Time.deltaTime * speed);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, targetAngle, 0), Time.deltaTime * speed * 2);
        
        UpdateInfoPosition();

        // Inner view hides the body and the hex panel every frame. Otherwise the body returns only
        // if it is visible and not hidden by HideOuter.
        if (isInnerView)
        {
            ShowHide_CarOuter(1);
            if (infoHexObj != null)
                infoHexObj.SetActive(false);
        }
        else
        {
            if (isVisible && !outerHidden)
                ShowHide_CarOuter(0);
            // Outside pits, the hex panel shows only once the car is within 0.1 of its target, so
            // it stays hidden while the car is still moving.
            if (infoHexObj != null && !isPit)
            {
                if (IsOnDestination(0.1f))
                    infoHexObj.SetActive(true);
                else
                    infoHexObj.SetActive(false);
            }
        }
    }

    public void UseBrakeLight()
    {
        StartCoroutine(BrakeLightCall());
    }

    IEnumerator BrakeLightCall()
    {
        Debug.Log("Brake RPC recived at : " + index);
        for(int i = 0; i < bl_freq; i++){
            brakeLight.SetActive(true);
            yield return new WaitForSeconds(bl_delay);
            brakeLight.SetActive(false);
            yield return new WaitForSeconds(bl_delay);
        }
    }

    public void UpdatePositionImmediate(Vector3 newPos)
    {
        // Snaps without easing and also resets the target, so Update has nothing left to
        // interpolate.
        targetPos = new Vector3(newPos.x,0.04f,newPos.z);
        transform.position = targetPos;
    }

    public void UpdateRotationImmediate(float newAngle)
    {
        targetAngle = newAngle;
        transform.rotation = Quaternion.Euler(0, newAngle, 0);
    }

    public void StayAtPosition()
    {
        // Makes the current position the target, so Update stops moving the car.
        targetPos = transform.position;
    }

    public bool IsOnDestination(float dist = 0.2f)
    {
        // True when the car is within dist of targetPos; the default 0.2 is looser than the 0.1
        // that Update passes.
        return Vector3.Distance(transform.position, targetPos) < dist;
    }

    public bool IsOnDestination(Vector3 dest)
    {
        return Vector3.Distance(transform.position, dest) < 0.1f;
    }

    public string Name
    {
        get
        {
            // Searches the room's player list by ActorNumber and returns an empty string when no
            // player matches, for example after that player left.
            string name = "";

            foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
            {
                if (player.ActorNumber == index)
                {
                    name = player.NickName;
                    break;
                }
            }

            return name;
        }
    }

    public Player PhotonPlayerRef
    {
        get
        {
            // Same search as Name, but returns null when no player matches; UpdateInfoBox then
            // skips its refresh.
            Player player = null;
            foreach (Photon.Realtime.Player p in PhotonNetwork.PlayerList)
            {
                if (p.ActorNumber == index)
                {
                    player = p;
                    break;
                }
            }
            return player;
        }
    }

    public void MoveWithAction(string action)
    {
    }

    public void UpdateInfoPosition()
    {
        if (infoObject == null)
            return;
        // Keeps the info button over the car by projecting the car's world position through the
        // main camera each frame.
        infoObject.transform.position = Camera.main.WorldToScreenPoint(transform.position);
        UpdateInfoBox();
    }

    public void ShowStratPart(Sprite spImg)
    {
        stratPartImg = spImg;
        // Restarts the strategy-part timeline that UpdateInfoBox runs.
        stratPartTime = 0f;
    }

    public void UpdateInfoBox()
    {
        if (infoObject == null)
            return;

        Photon.Realtime.Player pl = PhotonPlayerRef;
        if (pl == null)
            return;
        
        hex_PlayerName = pl.NickName;
        string infoText = hex_PlayerName + "\n";
        // In time trial the position is fixed at "0", and the popup leaves out the position and
        // lap lines.
        if (L9_SpectatorRPCs.isTimeTrial == true)
        {
            hex_PlayerPosition = "0";
        }
        else
        {
            Pos_3 = MultiplayerGamePlay.GetPlayerParamInt(pl, "pos", 0);
            hex_PlayerPosition = Pos_3.ToString();
            infoText += "Position: " + Pos_3 + "\n";

            // The shown lap is the "lap" property plus one, with a floor of 1; a stored 0 shows as
            // lap 1.
            int lap = MultiplayerGamePlay.GetPlayerParamInt(pl, "lap", 1) + 1; if(lap<1)lap=1;
            infoText += "Lap: " + lap + "\n";
        }
        
        hex_PlayerGear = MultiplayerGamePlay.GetPlayerParamInt(pl, "gear", 1).ToString();
        infoText += "Gear: " + hex_PlayerGear + "\n";

        hex_PlayerFuel = MultiplayerGamePlay.GetPlayerParamInt(pl, "fuel", 0).ToString();
        infoText += "Fuel: " + hex_PlayerFuel;

        infoPopup.transform.Find("Text").GetComponent<Text>().text = infoText;
        hex_PlayerColor = Player_Color;

        infoPopup.GetComponent<Image>().color = hex_PlayerColor;


        if (infoHexObj != null)
        {
            infoHexObj.GetComponent<Info_Hex>().UpdateInfoHex(hex_PlayerColor, hex_PlayerFuel, hex_PlayerName, hex_PlayerGear, hex_PlayerPosition);
        }

        // Strategy-part timeline: at 0 the image swaps in and the popup hides, and the image stays
        // for 2 s of accumulated frame time. Then the popup returns once and the timer jumps to 3,
        // after which the image stays hidden.
        if (stratPartTime < 2.0f)
        {
            if (stratPartTime == 0)
            {
                spObject.transform.GetChild(0).GetComponent<Image>().sprite = stratPartImg;
                infoPopup.SetActive(false);
            }
            stratPartTime += Time.deltaTime;
            spObject.SetActive(true);
        }else if (stratPartTime < 3.0f)
        {
            infoPopup.SetActive(true);
            stratPartTime = 3f;
            spObject.SetActive(false);
        }
        else
        {
            spObject.SetActive(false);
        }
    }

    public void Hide()
    {
        // Hides every child, including the hex panel, and the info button; Show reverses all of
        // it.
        isVisible = false;
        foreach (Transform spot in transform)
        {
            spot.gameObject.SetActive(false);
        }

        if (infoObject != null)
            infoObject.SetActive(false);
    }

    public void ShowHide_CarOuter(int showID)
    {
        //OFF Ourter Car
        if(showID == 0 && !transform.GetChild(0).gameObject.activeSelf)
        {
            foreach (Transform spot in transform)
            {
                spot.gameObject.SetActive(true);
            }
            // Re-enabling all children also turned these effects on, so they are switched back
            // off.
            if (brakeLight != null)
                brakeLight.SetActive(false);
            if (TyerSmoke != null)
                TyerSmoke.SetActive(false);
        }
        //On Ourter Car
        if(showID == 1 && transform.GetChild(0).gameObject.activeSelf)
        {
            foreach (Transform spot in transform)
            {
                spot.gameObject.SetActive(false);
            }
        }

        //Disable All include information
        if(showID == 2)
        {
            // Mode 2 also clears isVisible, so Update will not bring the body back until Show sets
            // it again.
            isVisible = false;
            foreach (Transform spot in transform)
            {
                spot.gameObject.SetActive(false);
            }

            if (infoObject != null)
            infoObject.SetActive(false);
        }
    }

    public void HideOuter()
    {
        // The flag is set before the early return, so Update respects the hidden state even when
        // the children are already off.
        outerHidden = true;
        if (!transform.GetChild(0).gameObject.activeSelf)
            return;
        foreach (Transform spot in transform)
        {
            spot.gameObject.SetActive(false);
        }
    }

    public void ShowOuter()
    {
        outerHidden = false;
        if (transform.GetChild(0).gameObject.activeSelf)
            return;
        foreach (Transform spot in transform)
        {
            spot.gameObject.SetActive(true);
        }
    }

    public void Show()
    {
        isVisible = true;
        outerHidden = false;
        foreach (Transform spot in transform)
        {
            spot.gameObject.SetActive(true);
        }

        if (infoObject != null)
            infoObject.SetActive(true);
    }

    public void OnDestroy()
    {
        // The info button lives under the Canvas rather than the car, so it has to be destroyed
        // here.
        if(infoObject != null)
            Destroy(infoObject);
    }

    public void OnMouseDown()
    {
        // Toggles the whole info button, whereas the button's own click toggles only the popup.
        if (infoObject == null)
            return;
        infoObject.SetActive(!infoObject.activeSelf);
    }

    void OnTriggerEnter(Collider other)
    {
        // Entering a "wp" trigger whose first child is named "pit" sets isPit. A "wp" trigger with
        // children but a different first child leaves isPit as it is. Any other collider, or a
        // "wp" with no children, clears it.
        if (other.gameObject.tag == "wp" && other.transform.childCount > 0)
        {
            if(other.gameObject.transform.GetChild(0).name == "pit")
            {
                Debug.Log("PIT");
                isPit = true;
            }
        }else
        {
            isPit = false;
            Debug.Log("Not PIT");
        }
    }
}
