/*
 * Owns the race's strategy-part inventory and the menu built from it. Start copies the counts from
 * L15_Garage_StratParts. After ShowStratpartButtons turns the menu on, Update spawns at most one
 * button per frame on a 0.02 s timer, into buttonsArea or topViewArea depending on the view. The
 * static self reference and static helpers let GalsaBex_StratPartButton read and clear the shared
 * selection. They also consume a part through UseStratPiece, StratPieceAction and ReduceStratPart,
 * or undo it with CancelStratPart. In time trial the inventory is bypassed and a single EXTRA_FUEL
 * button is offered until fuel is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GalsaBex_StratParts : MonoBehaviour {

    /// <summary>
    /// Part-to-count map; entries are removed when their count reaches zero. Update walks it by
    /// position with ElementAt, so its enumeration order fixes the button order and the number-key
    /// mapping.
    /// </summary>
    public Dictionary<StratPiece, int> myStratParts = new Dictionary<StratPiece, int>();
    /// <summary>
    /// Boundary objects whose Tarmac texture REMOVE_CURB swapped; ResetBoundaries reverts them and
    /// empties the list.
    /// </summary>
    public List<GameObject> removedBoundaries = new List<GameObject>();
    /// <summary>
    /// Billboards deactivated by REMOVE_CURB, reactivated by ResetBoundaries.
    /// </summary>
    public List<GameObject> hiddenBillboards = new List<GameObject>();
    /// <summary>
    /// Big billboards whose first two children were hidden; ResetBoundaries shows those children
    /// again.
    /// </summary>
    public List<GameObject> hiddenBigBills = new List<GameObject>();
    /// <summary>
    /// Spawned buttons in creation order; position 0 answers key 1, position 8 answers key 9.
    /// </summary>
    private List<GameObject> stratpartButtons = new List<GameObject>();

    public GameObject refButton;
    public GameObject buttonsArea;
    public GameObject topViewArea;

    /// <summary>
    /// Toggled by ShowStratpartButtons and cleared whenever a part is used; while false, no buttons
    /// are spawned.
    /// </summary>
    public bool showStratParts;
    /// <summary>
    /// True while buttons are still being spawned. It clears after the last inventory entry, or
    /// after the single time-trial button.
    /// </summary>
    private bool isCreating;
    /// <summary>
    /// Position in myStratParts of the next button to spawn.
    /// </summary>
    private int index;
    private float timer;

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
    /// Assigned in Start. The static helpers dereference it, so they rely on Start having run.
    /// </summary>
    public static GalsaBex_StratParts self;

    /// <summary>
    /// Part currently chosen in the menu; StratPiece.NONE means no selection.
    /// </summary>
    public StratPiece selectedStratPart=StratPiece.NONE;
    /// <summary>
    /// Button of the current selection, which ReduceStratPart hides or destroys.
    /// </summary>
    public static GameObject selectedButtonObject;

    /// <summary>
    /// Set when EXTRA_FUEL is used; in time trial it stops the fuel button from being spawned
    /// again.
    /// </summary>
    public bool IsFuelUsed = false;
    /// <summary>
    /// Set in Start from DS_Lap == 0.
    /// </summary>
    public bool IsTimeTrial = false;

    private void Start() {
        // Entries are copied into this dictionary, so consuming parts here leaves the garage's map
        // unchanged.
        foreach (var item in L15_Garage_StratParts.myStratParts)
        {
            myStratParts.Add(item.Key, item.Value);
        }
        selectedStratPart = StratPiece.NONE;
        self = this;
        if(Communication.InfoControl.DS_Lap == 0)
        {
            IsTimeTrial = true;
        }
        else
        {
            IsTimeTrial = false;
        }
    }

    private void Update() {
        
        // Key input is read every frame, before spawning.
        KeyMapping();
        
        // Once every entry has a button, spawning stops and the index rewinds. Time trial never
        // advances index, so it is excluded.
        if (index >= myStratParts.Count && IsTimeTrial==false) {
            isCreating = false;
            index = 0;
        }

        if (isCreating && showStratParts) {
            if (IsTimeTrial)
            {
                // One EXTRA_FUEL button with count 1 is spawned, and isCreating is cleared so each
                // menu toggle yields only that button.
                if (IsFuelUsed ==false)
                {
                    timer += Time.deltaTime;
                    if (timer > 0.02f)
                    {
                        timer = 0;
                        var part = new KeyValuePair<StratPiece, int>(StratPiece.EXTRA_FUEL, 1);
                        isCreating = false;
                        CreateStratPartButton(index, part);
                        return;
                    }
                }



            }
            else
            {
                // Normal mode spawns one entry per tick. Example: with 3 entries, indices 0, 1 and
                // 2 are built on successive ticks, then index 3 >= 3 stops spawning on the next
                // frame.
                timer += Time.deltaTime;
                if (timer > 0.02f)
                {
                    timer = 0;
                    var part = myStratParts.ElementAt(index);
                    CreateStratPartButton(index, part);
                    index++;
                }
            }
        }
        
    }



    /// <summary>
    /// Keys 1 to 9 press buttons 0 to 8 through the same Pressed path as a tap. Keys beyond the
    /// spawned count are ignored.
    /// </summary>
    private void KeyMapping() {
        if (stratpartButtons.Count > 0) {
            int tempID = -1;
            if (Input.GetKeyDown(KeyCode.Alpha1)) {
                tempID = 0;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2)) {
                tempID = 1;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha3)) {
                tempID = 2;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha4)) {
                tempID = 3;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha5)) {
                tempID = 4;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha6)) {
                tempID = 5;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha7)) {
                tempID = 6;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha8)) {
                tempID = 7;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha9)) {
                tempID = 8;
            }
            if (tempID != -1) {
                Debug.Log(tempID);
                if (tempID < stratpartButtons.Count) {
                    stratpartButtons[tempID].GetComponent<GalsaBex_StratPartButton>().Pressed();
                }
            }
        }
    }

    /// <summary>
    /// Destroys the buttons in both areas and toggles showStratParts; the buttons are rebuilt over
    /// later frames by Update. Turning the menu off also undoes and clears the current selection
    /// and restores boundaries.
    /// </summary>
    public void ShowStratpartButtons()
    {
        Debug.Log("ShowStratparts: IsInnerView: " + GalsaBex_CarController.ins.IsInnerView.ToString() + ", topViewArea ChildCount: " + topViewArea.transform.childCount + ", buttonsArea ChildCount: " + buttonsArea.transform.childCount);
        stratpartButtons.Clear();
        if (topViewArea.transform.childCount > 0) { 
        foreach(object child in topViewArea.transform)
        {
            Destroy((child as Transform).gameObject);
        }
        }
        if (buttonsArea.transform.childCount >0)
        {
            foreach (object child in buttonsArea.transform)
            {
                Destroy((child as Transform).gameObject);
            }
        }

        self.isCreating = true;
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
    /// Returns null for any part without a case. For WEATHER the icon follows Tyer_Type: 1 rain, 2
    /// cloud, 3 sun, any other value null.
    /// </summary>
    private Sprite GetIcon(StratPiece stratPiece) {
        Sprite theSprite = null;
        switch (stratPiece) {
            case StratPiece.DOUBLE_TURN: {
                    theSprite = doubleTurnIcon;
                }
                break;
            case StratPiece.REMOVE_CURB: {
                    theSprite = removeCurbIcon;
                }
                break;
            case StratPiece.EXTRA_FUEL: {
                    theSprite = extraFuelIcon;
                }
                break;
            case StratPiece.EXTRA_TURN: {
                    theSprite = extraTurnIcon;
                }
                break;
            case StratPiece.REPAIR_MOTOR: {
                    theSprite = repairMotorIcon;
                }
                break;
            case StratPiece.TURBO_BRAKE: {
                    theSprite = turboBrakeIcon;
                }
                break;
            case StratPiece.TURBO_GEAR: {
                    theSprite = turboGearIcon;
                }
                break;
            case StratPiece.TURBO_SPEED: {
                    theSprite = turboSpeedIcon;
                }
                break;
            case StratPiece.WEATHER: {
                    if (GalsaBex_CarController.ins.Tyer_Type == 1) {
                        theSprite = weatherIconRain;
                    }
                    else  if (GalsaBex_CarController.ins.Tyer_Type == 2) {
                        theSprite = weatherIconCloud;
                    }
                    else  if (GalsaBex_CarController.ins.Tyer_Type == 3) {
                        theSprite = weatherIconSun;
                    }

                }
                break;
        }
        return theSprite;
    }

    /// <summary>
    /// In the outer view, buttons sit along a sine wave: x = 150 + 202·i and y = 100 +
    /// 200·sin(22°·i). Example: i = 2 gives x = 554 and y ≈ 100 + 200·0.695 ≈ 239.
    /// </summary>
    private void CreateStratPartButton(float i, KeyValuePair<StratPiece, int> part) {
        var prefabButton = Instantiate(refButton);
        if (!GalsaBex_CarController.ins.IsInnerView)
        {
            var buttonSpacing = (100 + 102) * i;
            var frequency = 22;
            var amplitude = 200;
            float yOffset = Mathf.Sin(i * frequency * Mathf.Deg2Rad) * amplitude;
            // Setup errors, such as a missing img or num child, are caught so the button is still
            // parented and shown.
            try
            {
                prefabButton.GetComponent<GalsaBex_StratPartButton>().stratpart = part.Key;
                prefabButton.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                prefabButton.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (Exception e)
            {
            }
            prefabButton.transform.SetParent(buttonsArea.transform);
            prefabButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(150+buttonSpacing, 100 + yOffset, 0);
        }
        else
        {
            try
            {
                prefabButton.GetComponent<GalsaBex_StratPartButton>().stratpart = part.Key;
                prefabButton.transform.Find("img").GetComponent<Image>().sprite = GetIcon(part.Key);
                prefabButton.transform.Find("num").GetComponent<Text>().text = part.Value.ToString();
            }
            catch (Exception e)
            {
            }
            // Inner-view buttons are parented to topViewArea without a position being set here.
            prefabButton.transform.SetParent(topViewArea.transform);
        }


        prefabButton.SetActive(true);
        // Appending here keeps the list in creation order, which KeyMapping depends on.
        stratpartButtons.Add(prefabButton);
    }

    /// <summary>
    /// Does nothing without a selection or when the inventory lacks the selected part. REMOVE_CURB
    /// and EXTRA_TURN stay selected after use; every other part's selection is cleared.
    /// </summary>
    public static void UseStratPiece() {
        StratPiece temp = self.selectedStratPart;
        if (temp == StratPiece.NONE || !self.myStratParts.ContainsKey(temp)) {
            return;
        }
        self.showStratParts = false;
        StratPieceAction(self.selectedStratPart);
        List<StratPiece> dontRemove = new List<StratPiece>();
        dontRemove.Add(StratPiece.REMOVE_CURB);
        dontRemove.Add(StratPiece.EXTRA_TURN);

        if (!dontRemove.Contains(self.selectedStratPart)) {
            self.selectedStratPart = StratPiece.NONE;
        }
    }

    /// <summary>
    /// In time trial the selected button is destroyed and no count changes. Otherwise the count
    /// drops by one. Example: 2 becomes 1 and the button is only hidden, while 1 becomes 0, the
    /// entry is removed and the button destroyed.
    /// </summary>
    public void ReduceStratPart() {
        if (IsTimeTrial == true)
        {
            if (selectedButtonObject != null)
            {
                if (stratpartButtons.Contains(selectedButtonObject))
                {
                    stratpartButtons.Remove(selectedButtonObject);
                }
                Destroy(selectedButtonObject);
            }
            return;
        }
        StratPiece temp = selectedStratPart;
        if (temp == StratPiece.NONE || !self.myStratParts.ContainsKey(temp)) {
            return;
        }
        self.myStratParts[temp]--;
        if (self.myStratParts[temp] <= 0) {
            self.myStratParts.Remove(temp);
            if (selectedButtonObject != null) {
                if (stratpartButtons.Contains(selectedButtonObject)) {
                    stratpartButtons.Remove(selectedButtonObject);
                }

                Destroy(selectedButtonObject);
            }
        }
        else {
            if (selectedButtonObject != null) {
                selectedButtonObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Consumes the part and logs it against the current lap. TURBO_SPEED is consumed only when the
    /// gear is exactly 2 above CG. The default case reduces the count without logging.
    /// </summary>
    public static void StratPieceAction(StratPiece part) {
        switch (part) {
            case StratPiece.TURBO_SPEED: {
                    if (GalsaBex_CarController.ins.Gear_Multiplyer - GalsaBex_CarController.ins.CG == 2)
                    {
                        self.ReduceStratPart();
                        Communication.InfoControl.gameStats.AddTurboSpeed(GalsaBex_CarController.ins.ActualLap);
                    }
                }
                break;
            case StratPiece.WEATHER: {
                    GalsaBex_GameController.ins.ChangeWeather(GalsaBex_CarController.ins.Gear_Multiplyer, GalsaBex_CarController.ins.Tyer_Type);
                    self.ReduceStratPart();
                    MultiplayerGamePlay.self.UseWeatherStratPart(GalsaBex_CarController.ins.Gear_Multiplyer, GalsaBex_CarController.ins.Tyer_Type);
                    Communication.InfoControl.gameStats.AddWeatherPart(GalsaBex_CarController.ins.ActualLap);
                }
                break;
            case StratPiece.EXTRA_TURN: {
                    Debug.Log("EXTRA_TURN: " + GalsaBex_CarController.ins.ActualLap);
                    self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddExtraTurn(GalsaBex_CarController.ins.ActualLap);
                }
                break;
                
            case StratPiece.DOUBLE_TURN: {
                        GalsaBex_CarController.ins.Deativate_Steering_Btn(2, true);
                        self.ReduceStratPart();
                        Communication.InfoControl.gameStats.AddDoubleTurn(GalsaBex_CarController.ins.ActualLap);
                }
                break;
             case StratPiece.REMOVE_CURB: {
                     self.ReduceStratPart();
                     Communication.InfoControl.gameStats.AddRemoveCurb(GalsaBex_CarController.ins.ActualLap);

                }
                break;
            case StratPiece.TURBO_GEAR:
                {
                    self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddGearTurn(GalsaBex_CarController.ins.ActualLap);
                }
                break;
            case StratPiece.TURBO_BRAKE:
            {
                    self.ReduceStratPart();
                    Communication.InfoControl.gameStats.AddTurboBrake(GalsaBex_CarController.ins.ActualLap);

            }
                break;
             default: 
           {
                    
                    self.ReduceStratPart();
            }break;

        }
    }

    /// <summary>
    /// Reverts effects applied before use. TURBO_SPEED drops one gear when it is exactly 2 above
    /// CG; for example, CG 3 and gear 5 gives 4. TURBO_BRAKE rises one gear when it is exactly 2
    /// below CG. Parts without a case need no undo.
    /// </summary>
    public static void CancelStratPart(StratPiece part) {
        switch (part) {
            case StratPiece.DOUBLE_TURN: {
                    GalsaBex_CarController.ins.Deativate_Steering_Btn(2, true);
                }
                break;
            case StratPiece.TURBO_SPEED: {
                    if (GalsaBex_CarController.ins.Gear_Multiplyer - GalsaBex_CarController.ins.CG == 2)
                    {
                        GalsaBex_CarController.ins.Gear_Multiplyer--;
                        GalsaBex_GameController.ins.Gear_txt(GalsaBex_CarController.ins.Gear_Multiplyer.ToString());
                    }
                }
                break;
            case StratPiece.TURBO_BRAKE:
                {
                    if (GalsaBex_CarController.ins.CG - GalsaBex_CarController.ins.Gear_Multiplyer == 2)
                    {
                        GalsaBex_CarController.ins.Gear_Multiplyer++;
                        GalsaBex_GameController.ins.Gear_txt(GalsaBex_CarController.ins.Gear_Multiplyer.ToString());
                    }
                }
                break;
            case StratPiece.TURBO_GEAR: {
                    if (GalsaBex_CarController.ins.Gear_Multiplyer == GalsaBex_CarController.ins.NG ||
                        GalsaBex_CarController.ins.Gear_Multiplyer == GalsaBex_CarController.ins.PG)
                    {
                        GalsaBex_CarController.ins.Deativate_Steering_Btn(0, false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Clears the selection and both flags, and destroys the buttons only in the area of the
    /// current view. It then empties the list and restores boundaries; index is left as it is.
    /// </summary>
    public void ResetStratParts() {
        selectedStratPart = StratPiece.NONE;
        showStratParts = false;
        isCreating = false;
        if (GalsaBex_CarController.ins.IsInnerView)
        {
            foreach (object child in topViewArea.transform)
            {
                Destroy((child as Transform).gameObject);
            }
        }
        else
        {
            foreach (object child in buttonsArea.transform)
            {
                Destroy((child as Transform).gameObject);
            }
        }
        stratpartButtons.Clear();
        ResetBoundaries();
    }

    /// <summary>
    /// Puts boundTexture back on each listed boundary's Tarmac, reactivates billboards, shows the
    /// first two children of each big billboard, then empties all three lists.
    /// </summary>
    public void ResetBoundaries() {
        foreach (var item in self.removedBoundaries) {
            try {
                findChild(item.transform, "Tarmac").GetComponent<MeshRenderer>().materials[0].mainTexture = self.boundTexture;
            }
            catch (Exception e) {
            }
        }

        foreach (GameObject billboard in hiddenBillboards) {
            billboard.SetActive(true);
        }

        foreach (GameObject billboard in hiddenBigBills)
        {
            billboard.transform.GetChild(0).gameObject.SetActive(true);
            billboard.transform.GetChild(1).gameObject.SetActive(true);
        }
        hiddenBillboards.Clear();
        hiddenBigBills.Clear();
        self.removedBoundaries.Clear();
    }

    /// <summary>
    /// Depth-first search: a child's subtree is searched before later siblings are checked. It
    /// returns the first match, never trans itself, or null when nothing matches.
    /// </summary>
    public Transform findChild(Transform trans, string name) {
        Transform theSecond = null;
        foreach (Transform jildo in trans) {
            if (jildo.name == name) {
                theSecond = jildo;
                break;
            }
            else if (jildo.childCount > 0) {
                theSecond = findChild(jildo, name);
                if (theSecond != null) {
                    break;
                }
            }
        }
        return theSecond;
    }

}
