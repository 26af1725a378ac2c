/*
 * Holds the player's strategy-part inventory for a race and manages the buttons that show it, as a
 * singleton reached through self. Start copies the garage inventory. ShowStratpartButtons toggles
 * the menu, and Update then creates one button per timer tick, or a single extra-fuel button in
 * time trials. A pressed button sets selectedStratPart. UseStratPiece later applies it through
 * StratPieceAction, which consumes a unit with ReduceStratPart, while CancelStratPart undoes the
 * effects of an abandoned selection. Track changes made by REMOVE_CURB are kept in three lists
 * that ResetBoundaries reverts.
 */
using static Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TR_StratParts : MonoBehaviour
{
    /// <summary>
    /// Template cloned for each button; CreateStratPartButton activates each clone explicitly.
    /// </summary>
    public GameObject refButton;
    public GameObject buttonsArea;
    public GameObject topViewArea;
    public bool showStratParts = false;
    /// <summary>
    /// Per-race copy of the garage counts. ReduceStratPart decrements it and removes entries that
    /// reach zero.
    /// </summary>
    public Dictionary<StratPiece, int> myStratParts = new Dictionary<StratPiece, int>();
    /// <summary>
    /// isCreating and index drive the staggered button creation in Update; index is the ElementAt
    /// position of the next piece to get a button.
    /// </summary>
    private bool isCreating = false;
    private int index = 0;
    /// <summary>
    /// Objects changed by REMOVE_CURB, kept so that ResetBoundaries can restore them.
    /// </summary>
    public List<GameObject> removedBoundaries = new List<GameObject>();
    public List<GameObject> hiddenBillboards = new List<GameObject>();
    public List<GameObject> hiddenBigBills = new List<GameObject>();
    /// <summary>
    /// Live buttons in creation order; KeyMapping maps key 1 to element 0, and so on.
    /// </summary>
    private List<GameObject> stratpartButtons = new List<GameObject>();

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

    /// <summary>
    /// Accumulates frame time between button creations.
    /// </summary>
    private float timer = 0f;
    /// <summary>
    /// Assigned in Start; the static methods here and TR_StratPartButton reach the instance through
    /// it.
    /// </summary>
    public static TR_StratParts self;
    public StratPiece selectedStratPart;

    /// <summary>
    /// Button of the current selection, which ReduceStratPart hides or destroys.
    /// </summary>
    public static GameObject selectedButtonObject;

    public bool IsFuelUsed = false;
    /// <summary>
    /// Set in Start when InfoControl.DS_Lap is 0. A time trial offers only one extra-fuel button
    /// and consumes it by destroying the button.
    /// </summary>
    public bool IsTimeTrial = false;

    private void Start()
    {
        // Entries are copied into a new dictionary, so consuming parts during the race leaves
        // L15_Garage_StratParts.myStratParts unchanged.
        foreach (var k in L15_Garage_StratParts.myStratParts)
        {
            myStratParts.Add(k.Key, k.Value);
        }

        selectedStratPart = StratPiece.NONE;

        self = this;

        if (InfoControl.DS_Lap == 0)
        {
            IsTimeTrial = true;
        }
        else
        {
            IsTimeTrial = false;
        }
    }

    void Update()
    {
        KeyMapping();
        // Stops creation once every owned piece has a button. This check runs before creation, so
        // with an empty inventory isCreating is cleared before ElementAt is ever called.
        if (index >= myStratParts.Count && !IsTimeTrial)
        {
            isCreating = false;
            index = 0;
        }
        if (isCreating && showStratParts)
        {
            if (IsTimeTrial)
            {
                if (!IsFuelUsed)
                {
                    timer += Time.deltaTime;
                    // One button is made per tick longer than 0.02 s, roughly every second frame
                    // at 60 fps. Three owned pieces give indices 0, 1 and 2 over three ticks, and
                    // the next Update stops at index 3.
                    if (timer > 0.02f)
                    {
                        timer = 0;
                        // A time trial gets one extra-fuel button with a count of 1, and
                        // isCreating is cleared at once so the button is made only once per
                        // showing.
                        var temp = new KeyValuePair<StratPiece, int>(StratPiece.EXTRA_FUEL, 1);
                        isCreating = false;
                        CreateStratPartButton(index, temp);
                    }
                }
            }
            else
            {
                timer += Time.deltaTime;
                if (timer > 0.02f)
                {
                    timer = 0;
                    // ElementAt follows the dictionary's enumeration order, which sets the button
                    // order and therefore the key numbers.
                    var temp = myStratParts.ElementAt(index);
                    CreateStratPartButton(index, temp);
                    index++;
                }
            }
        }
    }

    /// <summary>
    /// Keys 1 to 9 press the button at index 0 to 8. Only the first key found down in the chain
    /// counts each frame, and numbers beyond the current button count are ignored.
    /// </summary>
    private void KeyMapping()
    {
        if (stratpartButtons.Count <= 0) return;
        int number = -1;
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            number = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            number = 1;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            number = 2;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            number = 3;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            number = 4;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            number = 5;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            number = 6;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            number = 7;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            number = 8;
        }
        if (number != -1)
        {
            if (number < stratpartButtons.Count)
            {
                stratpartButtons[number].GetComponent<TR_StratPartButton>().Pressed();
            }
        }
    }

    /// <summary>
    /// Toggles the menu. Either way, the old buttons in the area for the current view are destroyed
    /// and the list is cleared, and Update rebuilds only when showStratParts has become true. On
    /// closing, the selected piece's effect is undone and any REMOVE_CURB changes are reverted.
    /// </summary>
    public static void ShowStratpartButtons()
    {
        Debug.Log("Showing Stratpart");
        self.stratpartButtons.Clear();
        self.topViewArea.SetActive(TR_CarController.ins.IsInnerView);
        if (TR_CarController.ins.IsInnerView)
        {
            foreach (Transform child in self.topViewArea.transform)
            {
                // Unity defers Destroy to the end of the frame, so the children can be iterated
                // while they are being destroyed.
                Destroy(child.gameObject);
            }
        }
        else
        {
            foreach (Transform child in self.buttonsArea.transform)
            {
                Destroy(child.gameObject);
            }
        }
        self.isCreating = true;
        // Toggled after isCreating is set; Update builds buttons only when both are true.
        self.showStratParts = !self.showStratParts;
        if (!self.showStratParts)
        {
            CancelStratPart(self.selectedStratPart);
            self.selectedStratPart = StratPiece.NONE;
            selectedButtonObject = null;
            self.ResetBoundaries();
        }
    }

    /// <summary>
    /// Returns null for NONE or for any piece without a case. The weather icon follows Tyer_Type: 1
    /// gives rain, 2 cloud, 3 sun, and any other value leaves it null.
    /// </summary>
    private Sprite GetIcon(StratPiece stratPiece)
    {
        Sprite sprite = null;
        switch (stratPiece)
        {
            case StratPiece.DOUBLE_TURN:
                sprite = doubleTurnIcon;
                break;

            case StratPiece.REMOVE_CURB:
                sprite = removeCurbIcon;
                break;

            case StratPiece.EXTRA_FUEL:
                sprite = extraFuelIcon;
                break;

            case StratPiece.EXTRA_TURN:
                sprite = extraTurnIcon;
                break;

            case StratPiece.REPAIR_MOTOR:
                sprite = repairMotorIcon;
                break;

            case StratPiece.TURBO_BRAKE:
                sprite = turboBrakeIcon;
                break;

            case StratPiece.TURBO_GEAR:
                sprite = turboGearIcon;
                break;

            case StratPiece.TURBO_SPEED:
                sprite = turboSpeedIcon;
                break;

            case StratPiece.WEATHER:
                if (TR_CarController.ins.Tyer_Type == 1)
                {
                    sprite = weatherIconRain;
                }
                else if (TR_CarController.ins.Tyer_Type == 2)
                {
                    sprite = weatherIconCloud;
                }
                else if (TR_CarController.ins.Tyer_Type == 3)
                {
                    sprite = weatherIconSun;
                }
                break;

            default:
                break;
        }
        return sprite;
    }

    /// <summary>
    /// Outside the inner view, buttons sit on a rising curve: x = 150 + 202·i and y = 100 +
    /// 200·sin(22°·i). So i = 0 is at (150, 100), i = 1 at about (352, 175) and i = 2 at about
    /// (554, 239). In the inner view the button is only parented to topViewArea and gets no
    /// explicit position.
    /// </summary>
    private void CreateStratPartButton(float i, KeyValuePair<StratPiece, int> part)
    {
        var btn = Instantiate(refButton);
        if (!TR_CarController.ins.IsInnerView)
        {
            float y = 202 * i;
            float z = Mathf.Sin(i * 22 * Mathf.Deg2Rad) * 200;
            // Any exception while filling in the piece, icon or count is swallowed, so a button
            // without its img or num child is still parented, shown and listed.
            try
            {
                btn.GetComponent<TR_StratPartButton>().stratpart = part.Key;
                btn.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                btn.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (Exception)
            {
            }

            btn.transform.SetParent(buttonsArea.transform);
            btn.GetComponent<RectTransform>().anchoredPosition = new Vector3(150 + y, 100 + z, 0);
        }
        else
        {
            try
            {
                btn.GetComponent<TR_StratPartButton>().stratpart = part.Key;
                btn.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                btn.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (Exception)
            {
            }
            btn.transform.SetParent(topViewArea.transform);
        }
        btn.SetActive(true);
        // The list position equals the creation order, which is what KeyMapping numbers.
        stratpartButtons.Add(btn);
    }

    /// <summary>
    /// Applies the selected piece only when it is set and still owned; otherwise nothing happens.
    /// Afterwards REMOVE_CURB and EXTRA_TURN stay selected, and every other piece is cleared to
    /// NONE.
    /// </summary>
    public static void UseStratPiece()
    {
        var part = self.selectedStratPart;
        if (part == StratPiece.NONE || !self.myStratParts.ContainsKey(part))
        { return; }
        self.showStratParts = false;
        StratPieceAction(self.selectedStratPart);

        var staysList = new List<StratPiece>();
        staysList.Add(StratPiece.REMOVE_CURB);
        staysList.Add(StratPiece.EXTRA_TURN);
        if (!staysList.Contains(self.selectedStratPart))
        {
            self.selectedStratPart = StratPiece.NONE;
        }
    }

    /// <summary>
    /// Consumes one unit of the selected piece. In a time trial the button is simply dropped from
    /// the list and destroyed. Otherwise the count drops by one: from 2 it becomes 1 and the button
    /// is only hidden, while from 1 it reaches 0, the entry is removed and the button is destroyed.
    /// Nothing happens for NONE or for a piece no longer in the inventory.
    /// </summary>
    public void ReduceStratPart()
    {
        if (IsTimeTrial)
        {
            if (selectedButtonObject != null)
            {
                if (stratpartButtons.Contains(selectedButtonObject))
                {
                    stratpartButtons.Remove(selectedButtonObject);
                }
                Destroy(selectedButtonObject);
            }
        }
        else
        {
            var part = selectedStratPart;
            if (part == StratPiece.NONE || !self.myStratParts.ContainsKey(part))
            { return; }
            self.myStratParts[part]--;
            if (self.myStratParts[part] <= 0)
            {
                self.myStratParts.Remove(part);
                if (selectedButtonObject != null)
                {
                    if (stratpartButtons.Contains(selectedButtonObject))
                    {
                        stratpartButtons.Remove(selectedButtonObject);
                    }
                    Destroy(selectedButtonObject);
                }
            }
            else
            {
                if (selectedButtonObject != null)
                {
                    selectedButtonObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Consumes the piece and records the use in InfoControl.gameStats for the current lap.
    /// TURBO_SPEED reaches ReduceStratPart only when Gear_Multiplyer is exactly CG + 2; every other
    /// piece, including those without a case, is passed to it.
    /// </summary>
    public static void StratPieceAction(StratPiece part)
    {
        switch (part)
        {
            case StratPiece.TURBO_SPEED:
                if ((TR_CarController.ins.Gear_Multiplyer - TR_CarController.ins.CG) == 2)
                {
                    self.ReduceStratPart();
                    InfoControl.gameStats.AddTurboSpeed(TR_CarController.ins.ActualLap);
                }
                break;

            case StratPiece.WEATHER:
                // The weather is changed from the current gear multiplier and tyre type, and the
                // same pair is sent through TR_MultiplayerGameplay.
                TR_GameController.ins.ChangeWeather(TR_CarController.ins.Gear_Multiplyer, TR_CarController.ins.Tyer_Type);

                self.ReduceStratPart();
                TR_MultiplayerGameplay.self.UseWeatherStratPart(TR_CarController.ins.Gear_Multiplyer, TR_CarController.ins.Tyer_Type);
                InfoControl.gameStats.AddWeatherPart(TR_CarController.ins.ActualLap);
                break;

            case StratPiece.EXTRA_TURN:
                self.ReduceStratPart();
                InfoControl.gameStats.AddExtraTurn(TR_CarController.ins.ActualLap);
                break;

            case StratPiece.DOUBLE_TURN:
                // Called with true, the opposite of the (2, false) call made when the piece was
                // selected.
                TR_CarController.ins.Deativate_Steering_Btn(2, true);
                self.ReduceStratPart();
                InfoControl.gameStats.AddDoubleTurn(TR_CarController.ins.ActualLap);
                break;

            case StratPiece.REMOVE_CURB:
                self.ReduceStratPart();
                InfoControl.gameStats.AddRemoveCurb(TR_CarController.ins.ActualLap);
                break;

            case StratPiece.TURBO_GEAR:
                self.ReduceStratPart();
                InfoControl.gameStats.AddGearTurn(TR_CarController.ins.ActualLap);
                break;

            case StratPiece.TURBO_BRAKE:
                self.ReduceStratPart();
                InfoControl.gameStats.AddTurboBrake(TR_CarController.ins.ActualLap);
                break;

            default:
                self.ReduceStratPart();
                break;
        }
    }

    /// <summary>
    /// Writes the selection flag to the log.
    /// </summary>
    public void TopView_UI_OnSP(bool isSelected)
    {
        Debug.Log("Is Stratpart Selected: " + isSelected);
    }

    /// <summary>
    /// Reverses the selection-time effects of an abandoned piece; NONE and pieces without a case
    /// change nothing. The turbo cases step the gear multiplier one notch back toward CG only when
    /// it is exactly two away. For example, with CG 3, a multiplier of 5 becomes 4 for TURBO_SPEED,
    /// and 1 becomes 2 for TURBO_BRAKE.
    /// </summary>
    public static void CancelStratPart(StratPiece part)
    {
        switch (part)
        {
            case StratPiece.DOUBLE_TURN:
                TR_CarController.ins.Deativate_Steering_Btn(2, true);
                break;

            case StratPiece.TURBO_SPEED:
                if ((TR_CarController.ins.Gear_Multiplyer - TR_CarController.ins.CG) == 2)
                {
                    TR_CarController.ins.Gear_Multiplyer--;
                }
                break;

            case StratPiece.TURBO_BRAKE:
                if ((TR_CarController.ins.CG - TR_CarController.ins.Gear_Multiplyer) == 2)
                {
                    TR_CarController.ins.Gear_Multiplyer++;
                }
                break;

            case StratPiece.TURBO_GEAR:
                // Mirrors the TURBO_GEAR branch of OnSelectAction: the same NG/PG test with the
                // opposite flag.
                if (TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.NG || TR_CarController.ins.Gear_Multiplyer == TR_CarController.ins.PG)
                {
                    TR_CarController.ins.Deativate_Steering_Btn(0, false);
                }
                break;
        }
    }

    /// <summary>
    /// Full teardown without toggling. It clears the selection, hides the menu and stops creation,
    /// destroys the buttons in the current view's area and reverts REMOVE_CURB changes. Unlike
    /// ShowStratpartButtons, it does not call CancelStratPart.
    /// </summary>
    public static void ResetStratParts()
    {
        self.selectedStratPart = StratPiece.NONE;
        self.showStratParts = false;
        self.isCreating = false;
        if (TR_CarController.ins.IsInnerView)
        {
            foreach (Transform child in self.topViewArea.transform)
            {
                Destroy(child.gameObject);
            }
        }
        else
        {
            foreach (Transform child in self.buttonsArea.transform)
            {
                Destroy(child.gameObject);
            }
        }
        self.stratpartButtons.Clear();
        self.ResetBoundaries();
    }

    /// <summary>
    /// Puts boundTexture back on each recorded curb's Tarmac child, then reactivates hidden
    /// billboards and the first two children of each bigbill. All three lists are then emptied, so
    /// a second call does nothing. A failure on one curb is swallowed so the remaining curbs are
    /// still restored.
    /// </summary>
    public void ResetBoundaries()
    {
        foreach (var item in self.removedBoundaries)
        {
            try
            {
                findChild(item.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = self.boundTexture;
            }
            catch (Exception)
            {
            }
        }
        foreach (GameObject item in hiddenBillboards)
        {
            item.SetActive(true);
        }
        foreach (GameObject item in hiddenBigBills)
        {
            item.transform.GetChild(0).gameObject.SetActive(true);
            item.transform.GetChild(1).gameObject.SetActive(true);
        }
        hiddenBillboards.Clear();
        hiddenBigBills.Clear();
        self.removedBoundaries.Clear();
    }

    /// <summary>
    /// Depth-first search below trans, not counting trans itself; returns the first match, or null
    /// if there is none. Each child is compared before its subtree is searched, and that subtree is
    /// searched before later siblings. So with children A, which holds a Tarmac grandchild, and
    /// then Tarmac, the grandchild under A is returned.
    /// </summary>
    public Transform findChild(Transform trans, string name)
    {
        Transform found = null;
        foreach (Transform item in trans)
        {
            if (item.name == name)
            {
                found = item;
                break;
            }
            else
            {
                if (item.childCount > 0)
                {
                    found = findChild(item, name);
                    if (found != null) break;
                }
            }
        }
        return found;
    }
}
