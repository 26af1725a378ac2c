/*
 * Runs the in-race strategy-part menu: it copies the garage's part counts, builds one UI button
 * per owned part a few frames apart, and routes clicks or number keys to the matching button.
 * Selecting a button applies an immediate effect through the car and game controllers. Using a
 * selected part consumes one unit and logs it to game stats, and cancelling undoes the selection
 * effect. Both classes share the static self and selectedButtonObject, so L6_StratParts.Start must
 * run before any button is pressed. Track changes made by the curb removal are recorded in lists
 * so ResetBoundaries can restore them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class L6_StratParts : MonoBehaviour
{
    /// <summary>
    /// Set in Start; StratPartButton and the static methods reach this instance through it.
    /// </summary>
    public static L6_StratParts self;
    public GameObject refButton;
    public GameObject buttonsArea_Cockpit;
    public GameObject buttonsArea_Topview;

    /// <summary>
    /// Remaining count per owned part; ReduceStratPart decrements it and drops a key once it
    /// reaches zero.
    /// </summary>
    public Dictionary<StratPiece, int> myStratParts = new Dictionary<StratPiece, int>();
    public bool showStratParts;
    /// <summary>
    /// isCreating and index drive the staggered button creation in Update: index is the next
    /// dictionary position to build.
    /// </summary>
    bool isCreating = false;
    int index = 0;
    float timer = 0;

    [Header("Icons")]
    public Sprite doubleTurnIcon;
    public Sprite extraFuelIcon;
    public Sprite extraTurnIcon;
    public Sprite removeCurbIcon;
    public Sprite turboSpeedIcon;
    public Sprite turboBrakeIcon;
    public Sprite turboGearIcon;
    public Sprite repairMotorIcon;
    public Sprite weatherIconSun;
    public Sprite weatherIconCloud;
    public Sprite weatherIconRain;

    [Header("Textures")]
    public Texture tileTexture;
    public Texture boundTexture;

    public StratPiece selectedStratPart;

    /// <summary>
    /// The button of the current selection, so ReduceStratPart can hide or destroy it once the part
    /// is used.
    /// </summary>
    public static GameObject selectedButtonObject;

    /// <summary>
    /// Top-view buttons that Pressed moved out of buttonsArea_Topview; ResetStratParts destroys
    /// them separately, because clearing that area no longer reaches them.
    /// </summary>
    public List<Transform> tv_Selected_Stratparts = new List<Transform>();
    /// <summary>
    /// These three lists record what REMOVE_CURB changed, so ResetBoundaries can put it back.
    /// </summary>
    public List<GameObject> removedBoundaries = new List<GameObject>();
    public List<GameObject> hiddenBillboards = new List<GameObject>();
    public List<GameObject> hiddenBigBills = new List<GameObject>();

    public bool IsFuelUsed;
    public bool IsTimeTrial;
    void Start()
    {
        self = this;
        // Keys already present are skipped, so the garage count is kept only for parts not yet in
        // this dictionary.
        for (int i = 0; i < GarageStratParts.myStratParts.Count; i++)
        {
            StratPiece key = GarageStratParts.myStratParts.ElementAt(i).Key;
            if (!myStratParts.ContainsKey(key))
                myStratParts.Add(key, GarageStratParts.myStratParts.ElementAt(i).Value);
        }

        selectedStratPart = StratPiece.NONE;

        // A DS_Lap of zero marks the race as a time trial, which offers only the extra-fuel
        // button.
        if (Communication.InfoControl.DS_Lap == 0)
        {
            IsTimeTrial = true;
        }
        else
        {
            IsTimeTrial = false;
        }
    }

    List<GameObject> stratpartButtons = new List<GameObject>();
    void Update()
    {
        KeyMapping();

        // Wraps creation up once every part has a button; with an empty dictionary this runs
        // before the branches below, so nothing is built, not even the time-trial fuel button.
        if (index >= myStratParts.Count)
        {
            isCreating = false;
            index = 0;
        }

        if (isCreating)
        {
            if (showStratParts)
            {
                if (IsTimeTrial)
                {
                    if (!IsFuelUsed)
                    {
                        // One button is made at most every 0.02 seconds of frame time, so the menu
                        // fills in over several frames, not all at once.
                        timer += Time.deltaTime;
                        if (timer > 0.02f)
                        {
                            timer = 0f;

                            // A time trial always offers one EXTRA_FUEL button with count 1,
                            // whatever the dictionary holds, and creation stops after that single
                            // button.
                            KeyValuePair<StratPiece, int> part = new KeyValuePair<StratPiece, int>(StratPiece.EXTRA_FUEL, 1);

                            // This button is built only while IsFuelUsed is false, and
                            // OnSelectAction sets that flag, so after the fuel is used the button
                            // is not offered again.
                            isCreating = false;
                            CreateStratPartButton(index, part);
                        }
                    }
                }
                else
                {
                    timer += Time.deltaTime;
                    if (timer > 0.02f)
                    {
                        timer = 0f;

                        // ElementAt walks the dictionary in its enumeration order, so button
                        // positions follow that order: index 0 is the first part enumerated.
                        KeyValuePair<StratPiece, int> part = myStratParts.ElementAt(index);

                        CreateStratPartButton(index, part);
                        index += 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keys 1 to 9 press the button at positions 0 to 8 of stratpartButtons. The first key found
    /// down this frame wins, and a key past the end of the list is ignored; for example, 5 with
    /// three buttons does nothing.
    /// </summary>
    void KeyMapping()
    {
        if (stratpartButtons.Count > 0)
        {
            int keyPressed = -1;

            if (Input.GetKeyDown(KeyCode.Alpha1))
                keyPressed = 0;
            else if (Input.GetKeyDown(KeyCode.Alpha2))
                keyPressed = 1;
            else if (Input.GetKeyDown(KeyCode.Alpha3))
                keyPressed = 2;
            else if (Input.GetKeyDown(KeyCode.Alpha4))
                keyPressed = 3;
            else if (Input.GetKeyDown(KeyCode.Alpha5))
                keyPressed = 4;
            else if (Input.GetKeyDown(KeyCode.Alpha6))
                keyPressed = 5;
            else if (Input.GetKeyDown(KeyCode.Alpha7))
                keyPressed = 6;
            else if (Input.GetKeyDown(KeyCode.Alpha8))
                keyPressed = 7;
            else if (Input.GetKeyDown(KeyCode.Alpha9))
                keyPressed = 8;

            if (keyPressed == -1)
                return;

            if (keyPressed < stratpartButtons.Count)
            {
                stratpartButtons[keyPressed].GetComponent<StratPartButton>().Pressed();
            }
        }
    }

    /// <summary>
    /// Toggles the menu. Both button areas are emptied first, and Update then rebuilds the buttons
    /// over later frames if the menu is now shown. Destroy takes effect at the end of the frame, so
    /// the loops below can still enumerate the children they remove.
    /// </summary>
    public static void ShowStratpartButtons()
    {
        Debug.Log("Showing Stratpart");
        self.stratpartButtons.Clear();
        // The top-view area is only active in inner view; the cockpit area's active state is left
        // as it is.
        self.buttonsArea_Topview.SetActive(DS_L6_CarController.ins.IsInnerView);
        if (self.buttonsArea_Topview.transform.childCount > 0)
        {
            foreach (Transform trans in self.buttonsArea_Topview.transform)
                Destroy(trans.gameObject);
        }

        if (self.buttonsArea_Cockpit.transform.childCount > 0)
        {
            foreach (Transform trans in self.buttonsArea_Cockpit.transform)
                Destroy(trans.gameObject);
        }


        self.isCreating = true;
        self.showStratParts = !self.showStratParts;

        // Closing the menu also undoes any pending selection effect and restores the curbs,
        // billboards and bounds changed by REMOVE_CURB.
        if (!self.showStratParts)
        {
            CancelStratPart(self.selectedStratPart);

            self.selectedStratPart = StratPiece.NONE;
            selectedButtonObject = null;
            self.ResetBoundaries();
        }
    }

    /// <summary>
    /// Returns null for a part with no case, such as NONE, and for WEATHER when Tyer_Type is not 1,
    /// 2 or 3.
    /// </summary>
    Sprite GetIcon(StratPiece stratPiece)
    {
        Sprite icon = null;
        switch (stratPiece)
        {
            case StratPiece.DOUBLE_TURN:
                icon = doubleTurnIcon;
                break;
            case StratPiece.REMOVE_CURB:
                icon = removeCurbIcon;
                break;
            case StratPiece.EXTRA_FUEL:
                icon = extraFuelIcon;
                break;
            case StratPiece.EXTRA_TURN:
                icon = extraTurnIcon;
                break;
            case StratPiece.REPAIR_MOTOR:
                icon = repairMotorIcon;
                break;
            case StratPiece.TURBO_BRAKE:
                icon = turboBrakeIcon;
                break;
            case StratPiece.TURBO_GEAR:
                icon = turboGearIcon;
                break;
            case StratPiece.TURBO_SPEED:
                icon = turboSpeedIcon;
                break;
            case StratPiece.WEATHER:
                if (DS_L6_CarController.ins.Tyer_Type == 1) /// Rain
                    icon = weatherIconRain;
                else if (DS_L6_CarController.ins.Tyer_Type == 2) /// Cloud
                    icon = weatherIconCloud;
                else if (DS_L6_CarController.ins.Tyer_Type == 3) /// Sun
                    icon = weatherIconSun;
                break;
        }
        return icon;
    }

    /// <summary>
    /// In the cockpit view, buttons are placed on a rising curve: x = 150 + 202·i and y = 100 +
    /// 200·sin(22·i°). For i = 0 that gives (150, 100); for i = 1, about (352, 174.9); for i = 2,
    /// about (554, 238.9). Top-view buttons get no position here.
    /// </summary>
    void CreateStratPartButton(float i, KeyValuePair<StratPiece, int> part)
    {
        GameObject obj = Instantiate(refButton);

        if (!DS_L6_CarController.ins.IsInnerView)
        {
            float radius = 202 * i;
            float yMultiplyer = Mathf.Sin(i * 22 * Mathf.Deg2Rad) * 200f;

            // A missing component or child is swallowed, so the button is still parented, shown
            // and listed even if its icon or count could not be set.
            try
            {
                obj.GetComponent<StratPartButton>().stratpart = part.Key;
                obj.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                obj.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (System.Exception)
            {
            }
            // Parenting happens after the label setup, and anchoredPosition is set only once the
            // button sits under the cockpit area, so it is relative to that area.
            obj.transform.SetParent(buttonsArea_Cockpit.transform);
            obj.GetComponent<RectTransform>().anchoredPosition = new Vector3(150f + radius, 100 + yMultiplyer, 0f);
        }
        else
        {
            try
            {
                obj.GetComponent<StratPartButton>().stratpart = part.Key;
                obj.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                obj.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (System.Exception)
            {
            }
            obj.transform.SetParent(buttonsArea_Topview.transform);
        }

        obj.SetActive(true);
        // The list order is what KeyMapping indexes, so key 1 always refers to the first button
        // created.
        stratpartButtons.Add(obj);
    }

    /// <summary>
    /// Acts only when the selected part is still owned. After a successful use the selection is
    /// cleared, except for REMOVE_CURB, which stays selected.
    /// </summary>
    public static void UseStratPiece()
    {
        StratPiece part = self.selectedStratPart;
        if (part != StratPiece.NONE)
        {
            if (self.myStratParts.ContainsKey(part))
            {
                // The menu flag is cleared before the action, so Update stops building buttons
                // even if the action consumes nothing, as for TURBO_SPEED when its gear condition
                // fails.
                self.showStratParts = false;
                StratPieceAction(self.selectedStratPart);
                if (self.selectedStratPart != StratPiece.REMOVE_CURB)
                    self.selectedStratPart = StratPiece.NONE;
            }
        }
    }

    /// <summary>
    /// Consumes one unit of the selected part. At zero, the entry and its button are removed;
    /// otherwise the button is only hidden. For example, a count of 2 becomes 1 and the button is
    /// deactivated, not destroyed.
    /// </summary>
    public void ReduceStratPart()
    {
        StratPiece part = selectedStratPart;
        if (part != StratPiece.NONE)
        {
            if (myStratParts.ContainsKey(part))
            {
                myStratParts[part]--;

                if (myStratParts[part] <= 0)
                {
                    myStratParts.Remove(part);
                    if (selectedButtonObject != null)
                    {
                        // The button is taken out of stratpartButtons before it is destroyed, so
                        // KeyMapping's indices no longer count it.
                        if (stratpartButtons.Contains(selectedButtonObject))
                            stratpartButtons.Remove(selectedButtonObject);
                        Destroy(selectedButtonObject);
                    }
                }
                else
                {
                    if (selectedButtonObject != null)
                        selectedButtonObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Each case applies the use-time effect, consumes one unit through ReduceStratPart and logs
    /// the current ActualLap to game stats. TURBO_SPEED is consumed only when Gear_Multiplyer minus
    /// CG equals 2; otherwise nothing happens. The default case covers parts such as EXTRA_FUEL and
    /// REPAIR_MOTOR, and does nothing for NONE because ReduceStratPart ignores it.
    /// </summary>
    public static void StratPieceAction(StratPiece part)
    {
        switch (part)
        {
            case StratPiece.TURBO_SPEED:
                if (DS_L6_CarController.ins.Gear_Multiplyer - DS_L6_CarController.ins.CG == 2)
                {
                    self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddTurboSpeed(DS_L6_CarController.ins.ActualLap);
                }
                break;
            case StratPiece.WEATHER:

                // ChangeWeather receives the current gear multiplier and tyre type before the part
                // is consumed.
                DS_L6_GameController.ins.ChangeWeather(DS_L6_CarController.ins.Gear_Multiplyer, DS_L6_CarController.ins.Tyer_Type);
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddWeatherPart(DS_L6_CarController.ins.ActualLap);
                break;
            case StratPiece.EXTRA_TURN:
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddExtraTurn(DS_L6_CarController.ins.ActualLap);
                break;
            case StratPiece.DOUBLE_TURN:
                // Passing true here undoes the false that OnSelectAction passed for DOUBLE_TURN at
                // selection.
                DS_L6_CarController.ins.Deativate_Steering_Btn(2, true);
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddDoubleTurn(DS_L6_CarController.ins.ActualLap);
                break;
            case StratPiece.REMOVE_CURB:
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddRemoveCurb(DS_L6_CarController.ins.ActualLap);
                break;
            case StratPiece.TURBO_GEAR:
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddGearTurn(DS_L6_CarController.ins.ActualLap);

                break;
            case StratPiece.TURBO_BRAKE:
                self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddTurboBrake(DS_L6_CarController.ins.ActualLap);
                break;
            default:
                self.ReduceStratPart();
                break;
        }
    }

    public void TopView_UI_OnSP(bool isSelected)
    {
        Debug.Log("Is Stratpart Selected: " + isSelected);
    }

    /// <summary>
    /// Reverses what selecting a part changed, for parts that change car state before they are
    /// used. TURBO_SPEED lowers the multiplier by one when it is exactly 2 above CG; for example,
    /// CG 3 and multiplier 5 become 4. TURBO_BRAKE mirrors this, so CG 3 and multiplier 1 become 2.
    /// Other parts need no undo.
    /// </summary>
    public static void CancelStratPart(StratPiece part)
    {
        Debug.Log("Cancel Stratpart");
        switch (part)
        {
            case StratPiece.DOUBLE_TURN:
                DS_L6_CarController.ins.Deativate_Steering_Btn(2, true);
                break;
            case StratPiece.TURBO_SPEED:
                if (DS_L6_CarController.ins.Gear_Multiplyer - DS_L6_CarController.ins.CG == 2)
                {
                    DS_L6_CarController.ins.Gear_Multiplyer--;
                    DS_L6_GameController.ins.Gear_txt(DS_L6_CarController.ins.Gear_Multiplyer.ToString());
                }
                break;
            case StratPiece.TURBO_BRAKE:
                if (DS_L6_CarController.ins.CG - DS_L6_CarController.ins.Gear_Multiplyer == 2)
                {
                    DS_L6_CarController.ins.Gear_Multiplyer++;
                    DS_L6_GameController.ins.Gear_txt(DS_L6_CarController.ins.Gear_Multiplyer.ToString());
                }
                break;
            case StratPiece.TURBO_GEAR:
                // Only when the multiplier equals NG or PG; this matches the condition under which
                // OnSelectAction passed true.
                if (DS_L6_CarController.ins.Gear_Multiplyer == DS_L6_CarController.ins.NG || DS_L6_CarController.ins.Gear_Multiplyer == DS_L6_CarController.ins.PG)
                {
                    DS_L6_CarController.ins.Deativate_Steering_Btn(0, false);
                }
                break;
        }
    }

    /// <summary>
    /// Clears the menu without toggling it. Only the area of the current view is emptied, while
    /// buttons moved out in top view are destroyed from tv_Selected_Stratparts.
    /// </summary>
    public void ResetStratParts()
    {
        selectedStratPart = StratPiece.NONE;
        showStratParts = false;
        isCreating = false;

        if (DS_L6_CarController.ins.IsInnerView)
        {
            foreach (Transform trans in buttonsArea_Topview.transform)
            {
                if (trans != null)
                    Destroy(trans.gameObject);
            }
        }
        else
        {
            foreach (Transform trans in buttonsArea_Cockpit.transform)
            {
                if (trans != null)
                    Destroy(trans.gameObject);
            }
        }

        if (tv_Selected_Stratparts.Count > 0)
        {
            foreach (Transform trans in tv_Selected_Stratparts)
            {
                if (trans != null)
                    Destroy(trans.gameObject);
            }
            tv_Selected_Stratparts.Clear();
        }

        stratpartButtons.Clear();

        ResetBoundaries();

        Debug.Log("Reseting StratParts");
    }

    /// <summary>
    /// Restores what REMOVE_CURB changed: bound textures, billboards and the first two children of
    /// big billboards. The lists are then cleared, so a second call does nothing.
    /// </summary>
    public void ResetBoundaries()
    {
        foreach (GameObject _go in removedBoundaries)
        {
            try
            {
                // If findChild finds no "Tarmac" child it returns null, and the resulting
                // exception is swallowed, so one such object does not stop the loop.
                findChild(_go.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = boundTexture;
            }
            catch (System.Exception)
            {
            }
        }

        foreach (GameObject _bill in hiddenBillboards)
        {
            _bill.SetActive(true);
        }

        foreach (GameObject _bill in hiddenBigBills)
        {
            _bill.transform.GetChild(0).gameObject.SetActive(true);
            _bill.transform.GetChild(1).gameObject.SetActive(true);
        }

        hiddenBillboards.Clear();
        hiddenBigBills.Clear();
        removedBoundaries.Clear();
    }

    /// <summary>
    /// Depth-first search of the descendants of trans, excluding trans itself. It returns the first
    /// child named name in hierarchy order, or null if none matches.
    /// </summary>
    public Transform findChild(Transform trans, string name)
    {
        Transform finalTrans = null;
        foreach (Transform child in trans)
        {
            if (child.name == name)
            {
                finalTrans = child;
                break;
            }
            else
            {
                if (child.childCount > 0)
                {
                    finalTrans = findChild(child, name);
                    if (finalTrans != null)
                        break;
                }
            }
        }
        return finalTrans;
    }
}

public class StratPartButton : MonoBehaviour
{
    public StratPiece stratpart;
    public GameObject parentObject;
    /// <summary>
    /// Local position captured in Start, when the button is first enabled; an unselected cockpit
    /// button snaps back to it every frame.
    /// </summary>
    Vector3 myPosition;
    public bool isSelected;

    void Start()
    {
        myPosition = GetComponent<RectTransform>().localPosition;
    }

    /// <summary>
    /// A selected button eases toward a fixed spot each frame, covering deltaTime·10 of the
    /// remaining distance; at 60 fps that is about a sixth per frame. In inner view the target
    /// depends on whether TopView_Pannel is open. Unselected top-view buttons are left where they
    /// are.
    /// </summary>
    void Update()
    {
        if (DS_L6_CarController.ins.IsInnerView)
        {
            if (isSelected)
            {
                if (DS_L6_GameController.ins.TopView_Pannel.activeSelf)
                {
                    GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(700, 320f, 0f), Time.deltaTime * 10f);
                }
                else
                {
                    GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(800, 0, 0f), Time.deltaTime * 10f);
                }
            }
        }
        else if (isSelected)
        {
            GetComponent<RectTransform>().localPosition = Vector3.Lerp(GetComponent<RectTransform>().localPosition, new Vector3(800, GetComponent<RectTransform>().localPosition.y, 0f), Time.deltaTime * 10f);
        }
        else
            GetComponent<RectTransform>().localPosition = myPosition;
    }


    /// <summary>
    /// Toggles the selection. Selecting hides the sibling buttons, records the part and button in
    /// L6_StratParts, and then runs OnSelectAction. Deselecting puts the button back and undoes the
    /// selection through CancelSelection.
    /// </summary>
    public void Pressed()
    {
        isSelected = !isSelected;
        if (isSelected)
        {
            // parentObject must be the button area this button sits in; every other child of it is
            // hidden while this one is selected.
            foreach (Transform trans in parentObject.transform)
            {
                if (!trans.Equals(this.transform))
                    trans.gameObject.SetActive(false);
            }

            L6_StratParts.self.selectedStratPart = stratpart;
            L6_StratParts.selectedButtonObject = gameObject;
            if (DS_L6_CarController.ins.IsInnerView)
            {
                // In inner view the button is moved up one level, so it stays visible when
                // buttonsArea_Topview is hidden on the next lines; it is tracked in
                // tv_Selected_Stratparts for later cleanup.
                transform.parent = parentObject.transform.parent.transform;
                L6_StratParts.self.tv_Selected_Stratparts.Add(gameObject.transform);
                L6_StratParts.self.buttonsArea_Topview.SetActive(false);
            }

            OnSelectAction(L6_StratParts.self.selectedStratPart);
            Add_GametesterDP(L6_StratParts.self.selectedStratPart);
            Debug.Log("Stratpart Action");
        }
        else
        {
            if (DS_L6_CarController.ins.IsInnerView)
            {
                L6_StratParts.self.buttonsArea_Topview.SetActive(true);
                // Moves the button back under the top-view area before CancelSelection reactivates
                // that area's children.
                transform.parent = L6_StratParts.self.buttonsArea_Topview.transform;
            }
            CancelSelection();
            Debug.Log("Stratpart Cancel");
        }
    }

    /// <summary>
    /// Also reached from OnSelectAction when a motor repair is not needed. The undo uses the part
    /// stored in L6_StratParts, not this button's own stratpart.
    /// </summary>
    public void CancelSelection()
    {
        foreach (Transform trans in parentObject.transform)
        {
            trans.gameObject.SetActive(true);
        }
        L6_StratParts.CancelStratPart(L6_StratParts.self.selectedStratPart);
        L6_StratParts.self.selectedStratPart = StratPiece.NONE;
        L6_StratParts.selectedButtonObject = null;
        isSelected = false;
        L6_StratParts.self.ResetBoundaries();
    }

    public void GameTester_DP(int dp)
    {
        Communication.InfoControl.gameTesterDP.GT_Datapoint_Call(dp);
    }

    /// <summary>
    /// Each part maps to a fixed data point id; a part with no case, such as NONE, sends 0.
    /// </summary>
    void Add_GametesterDP(StratPiece sp)
    {
        Debug.Log("Add_GametesterDP: " + sp);
        int dp = 0;
        switch (sp)
        {
            case StratPiece.WEATHER:
                dp = 44;
                break;
            case StratPiece.REMOVE_CURB:
                dp = 45;
                break;
            case StratPiece.REPAIR_MOTOR:
                dp = 46;
                break;
            case StratPiece.TURBO_GEAR:
                dp = 47;
                break;
            case StratPiece.DOUBLE_TURN:
                dp = 48;
                break;
            case StratPiece.TURBO_SPEED:
                dp = 49;
                break;
            case StratPiece.TURBO_BRAKE:
                dp = 50;
                break;
            case StratPiece.EXTRA_FUEL:
                dp = 51;
                break;
            case StratPiece.EXTRA_TURN:
                dp = 52;
                break;
        }

        GameTester_DP(dp);
    }

    /// <summary>
    /// Effects that happen as soon as a part is selected. EXTRA_FUEL and REPAIR_MOTOR are consumed
    /// right here; REMOVE_CURB only changes the track and is consumed later through UseStratPiece.
    /// Every path ends by reporting the data point.
    /// </summary>
    public void OnSelectAction(StratPiece sp)
    {
        switch (sp)
        {
            case StratPiece.DOUBLE_TURN:
                DS_L6_CarController.ins.Deativate_Steering_Btn(2, false);
                break;
            case StratPiece.TURBO_GEAR:
                if (DS_L6_CarController.ins.Gear_Multiplyer == DS_L6_CarController.ins.NG || DS_L6_CarController.ins.Gear_Multiplyer == DS_L6_CarController.ins.PG)
                {
                    DS_L6_CarController.ins.Deativate_Steering_Btn(0, true);
                }
                break;
            case StratPiece.EXTRA_FUEL:
                // Fuel grows by 5 and is capped at 55; for example, 52 becomes 57 and is then
                // clamped to 55.
                DS_L6_CarController.ins.Allowed_Move_Count += 5f;
                if (DS_L6_CarController.ins.Allowed_Move_Count > 55f)
                    DS_L6_CarController.ins.Allowed_Move_Count = 55f;
                DS_L6_GameController.ins.FuelText(DS_L6_CarController.ins.Allowed_Move_Count.ToString());
                L6_StratParts.self.ReduceStratPart();
                Communication.InfoControl.gameStats.AddExtraFuel(DS_L6_CarController.ins.ActualLap);
                L6_StratParts.self.IsFuelUsed = true;
                L6_StratParts.self.showStratParts = false;
                Information_PopUp.Instance.ShowMessage("Added Extra Fuel", true);
                break;
            case StratPiece.REPAIR_MOTOR:
                // A repair is only possible after a crash; with CrashCount at zero the selection
                // is cancelled and nothing is consumed.
                if (DS_L6_CarController.ins.CrashCount > 0)
                {
                    DS_L6_GameController.ins.GearBox_UI(0);
                    DS_L6_CarController.ins.CrashCount = 0;
                    L6_StratParts.self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddRepairMotor(DS_L6_CarController.ins.ActualLap);
                    DS_L6_CarController.ins.Deativate_Steering_Btn(1, true);
                    if (DS_L6_CarController.ins.Gear_Multiplyer != DS_L6_CarController.ins.NG && DS_L6_CarController.ins.Gear_Multiplyer != DS_L6_CarController.ins.PG)
                    {
                        DS_L6_CarController.ins.Deativate_Steering_Btn(0, true);
                    }
                    L6_StratParts.self.showStratParts = false;
                    Information_PopUp.Instance.ShowMessage("Motor Repaired", true);
                }
                else
                {
                    Debug.Log("cancel stratpart due to non usability ");
                    CancelSelection();
                }
                break;
            case StratPiece.REMOVE_CURB:
                // Earlier records are cleared here without restoring them, so a later
                // ResetBoundaries will only undo this call's changes.
                L6_StratParts.self.removedBoundaries.Clear();
                TrackPieceSettings[] allTrackPieces = FindObjectsOfType(typeof(TrackPieceSettings)) as TrackPieceSettings[];

                // The node nearest the car's current polygon supplies the ParentNumber that the
                // track piece numbers are compared with.
                Node node = DS_L6_GameController.ins.AI.findNodeWithPosition(DS_L6_CarController.ins.CurruntPolygon.transform.position, 0.2f);

                foreach (var trackPiece in allTrackPieces)
                {
                    // Keeps the current piece and the next two; for example, with ParentNumber 10,
                    // only pieces 10, 11 and 12 are processed.
                    int cn = trackPiece.pieceNumber - node.ParentNumber;
                    if (cn <= 2 && cn >= 0)
                    {
                        // The piece's bounds are the union of all its renderer bounds. With no
                        // renderers they stay at the default, centred on the origin, and the
                        // sphere below is cast there.
                        Bounds bounds = new Bounds();
                        Renderer[] renderers = trackPiece.gameObject.GetComponentsInChildren<Renderer>();
                        if (renderers.Length > 0)
                        {
                            int ck = 0;
                            foreach (Renderer render in renderers)
                            {
                                if (ck++ == 0)
                                {
                                    bounds = render.bounds;
                                }
                                else
                                {
                                    bounds.Encapsulate(render.bounds);
                                }
                            }
                        }

                        foreach (var item in Physics.OverlapSphere(bounds.center, 2.1f))
                        {
                            // Colliders named Cube or pit_collider are skipped even when tagged
                            // boundry; BoundaryInRange drops anything that sits next to a waypoint
                            // of a far piece.
                            if (item.tag == "boundry" && !item.name.StartsWith("Cube") && !item.name.StartsWith("pit_collider") && BoundaryInRange(item.transform.position, node.ParentNumber))
                            {
                                try
                                {
                                    L6_StratParts.self.removedBoundaries.Add(item.gameObject);
                                    // The object is recorded before its texture is swapped, so
                                    // ResetBoundaries restores it even if the swap throws.
                                    L6_StratParts.self.findChild(item.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = L6_StratParts.self.tileTexture;
                                }
                                catch (System.Exception)
                                {
                                }
                                Debug.Log("Boundry found!");
                            }

                            if (item.tag == "billboard" && BoundaryInRange(item.transform.position, node.ParentNumber))
                            {
                                L6_StratParts.self.hiddenBillboards.Add(item.gameObject);
                                item.gameObject.SetActive(false);
                            }
                            if (item.tag == "bigbill" && BoundaryInRange(item.transform.position, node.ParentNumber))
                            {
                                L6_StratParts.self.hiddenBigBills.Add(item.gameObject);
                                // Only the first two children are hidden, matching what
                                // ResetBoundaries reactivates.
                                item.transform.GetChild(0).gameObject.SetActive(false);
                                item.transform.GetChild(1).gameObject.SetActive(false);
                            }
                        }
                    }
                }
                break;
            case StratPiece.EXTRA_TURN:
                DS_L6_CarController.ins.Move_Indicator_Activate(true);
                // One extra move is added with no cap and no unit consumed; StratPieceAction
                // consumes it when the part is used.
                DS_L6_CarController.ins.Allowed_Move_Count += 1;
                Information_PopUp.Instance.ShowMessage("Added Extra Turn", true);
                Debug.Log("<color=lime>EXTRA_TURN</color>");
                break;
        }

        Add_GametesterDP(sp);
    }

    /// <summary>
    /// Returns false as soon as any waypoint within 1 unit of bPos maps to a node whose
    /// ParentNumber lies outside currentNum to currentNum + 2. It returns true when no waypoint is
    /// near or none maps to a node.
    /// </summary>
    bool BoundaryInRange(Vector3 bPos,int currentNum)
    {
        bool inLimit = true;
        foreach (var item in Physics.OverlapSphere(bPos, 1.0f))
        {
            if(item.tag == "wp")
            {
                Debug.Log("Checking : " + item.name);
                Node node1 = AIController.self.findNodeWithPosition(item.transform.position, 0.2f);
                if(node1 != null)
                {
                    int cn = node1.ParentNumber - currentNum;
                    if(cn > 2 || cn < 0)
                    {
                        inLimit = false;
                        break;
                    }
                }
            }
        }

        return inLimit;
    }
}
