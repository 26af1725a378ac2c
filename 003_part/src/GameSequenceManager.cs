/*
 * Replays a recorded race: it fetches a saved game history from the web API, rebuilds the track
 * (from the server by ID, or from a local prefab when the ID is 0), spawns a car for every
 * recorded player, and then plays the timestamped actions back frame by frame. Start requests the
 * history; LoadHistorySuccess deserializes it and calls InitializeLevel, which reaches
 * AfterCreatingTrack either directly or through LoadTrackWithID and LoadTrackSuccess.
 * AfterCreatingTrack sets isReady, and only then does Update advance the clock, apply each due
 * group of actions to the cars and to the lap, timer and weather UI, and steer the camera. The
 * static replaySpeed scales the replay clock, the time-trial countdown and the camera smoothing
 * alike.
 */
using System.Collections.Generic;
using UnityEngine;
using static Communication;
using UnityEngine.UI;
using System;
using System.Linq;
using SimpleJSON;

public class GameSequenceManager : MonoBehaviour
{
    /// <summary>
    /// Recorded history; null until LoadHistorySuccess parses it, so Update may only read it once
    /// isReady is set.
    /// </summary>
    private GameSequenceRecorder sequence;
    /// <summary>
    /// Set by AfterCreatingTrack once every car exists; gates all replay work in Update.
    /// </summary>
    public bool isReady = false;
    public bool endSequence = false;
    /// <summary>
    /// Replay clock in recorded seconds, compared against the timestamp keys of sequence.param; the
    /// constructor starts it at -2, so an event keyed 0 fires only after just over 2 seconds of
    /// replay time.
    /// </summary>
    public float timer;
    /// <summary>
    /// Position of the next timestamp group to play; at most one group is consumed per frame.
    /// </summary>
    private int currentIndex = 0;

    // Game Parts
    [Header("Game Parts")]
    public GameObject trackPrefab;
    public GameObject endPanel;

    //Weather
    [Header("Weather")]
    public Image WeatherIndicator_IMG;
    public Sprite Rain_SP;
    public Sprite Cloud_SP;
    public Sprite Sun_SP;
    // List of players
    [Header("Players")]
    public GameObject playerObject;
    public GameObject opponentObject;
    /// <summary>
    /// Maps recorded player names to their spawned cars; filled in AfterCreatingTrack and read by
    /// Update, hideBots, showBots and ControlCamera.
    /// </summary>
    private Dictionary<string, GameObject> playersInGame = new Dictionary<string, GameObject>();
    /// <summary>
    /// Action codes that move a car; they match the short codes produced by
    /// GameParams.translateAction. Any other action only affects the UI.
    /// </summary>
    private List<string> movementActions= new List<string>{"F", "L", "R", "FL", "FR", "FU", "FD", "FLU", "FLD", "FRU", "FRD", "Crash"};
    [Range(0.1f, 5)]
    public float playSpeed = 1f;
    public GameObject viewCamera;
    private string gameMode = "timeTrial";
    /// <summary>
    /// Countdown shown in time-trial mode, seeded by the StartTimeTrial event and reduced by scaled
    /// frame time.
    /// </summary>
    float timerInTimetrial = 0;

    [Header("Texts")]
    public Text lapText;
    public Text timerTimeTrial;

    // Camera and Loader
    public Camera Main_Camera;
    public GameObject Second_Cam;
    public GameObject Loading_Panel;

    /// <summary>
    /// Shared playback multiplier; set from the scrollbar it ranges from 1x to 3x.
    /// </summary>
    public static float replaySpeed = 1f;
    [Header("Speed Control")]
    public Text SpeedScrollBtn_Txt;
    public Scrollbar Speed_ScrollBar;
    
    private bool isScrollBarActive = false;

    private int colorID = 0;
    /// <summary>
    /// The result arrives through LoadHistorySuccess or LoadhistoryFail.
    /// </summary>
    void Start()
    {
        InfoControl.webAPIServives.LoadGameHistory(8, InfoControl.ShowDSLVL, LoadHistorySuccess, LoadhistoryFail );
        
        Check_Camera_Offset();
    }
    
    /// <summary>
    /// With isScrollBar true, maps the scrollbar value (0 to 1) to a speed of 1x to 3x, e.g. 0.5
    /// gives 0.5*2+1 = 2 and the label 2.0x; with false it only toggles the scrollbar's visibility.
    /// </summary>
    public void SpeedScrollCall(bool isScrollBar)
    {
        if(isScrollBar)
        {
            replaySpeed = (Speed_ScrollBar.value * 2) + 1;
            SpeedScrollBtn_Txt.text = replaySpeed.ToString("F1") + "x";
        }
        else
        {
            isScrollBarActive = !isScrollBarActive;
            Speed_ScrollBar.gameObject.SetActive(isScrollBarActive);
        }        
    }

    /// <summary>
    /// Hides the second camera and gives the main camera the whole screen as its viewport (origin
    /// 0,0, size 1,1).
    /// </summary>
    void Check_Camera_Offset()
    {
        Vector2 zeroVector2 = new Vector2(0f, 0f);

        Second_Cam.SetActive(false);

        Vector2 size2 = new Vector2(1f, 1f);
        Main_Camera.rect = new Rect(zeroVector2, size2);
    }
    /// <summary>
    /// Only a success status leads on to InitializeLevel; an error status shows the end panel, and
    /// any other status leaves the scene idle with isReady false.
    /// </summary>
    private void LoadHistorySuccess(string response)
    {
        Debug.Log(response);
        JSONNode jsonArray = JSON.Parse(response);
        if (jsonArray["status"] == "success")
        {
            string gameData = jsonArray["game_data"];
            sequence = GameSequenceRecorder.Deserialize(gameData);
            InitializeLevel();
        }
        else if (jsonArray["status"] == "error")
        {
            Debug.Log("Error: " + jsonArray["message"].Value);
            endPanel.SetActive(true);
        }
    }

    /// <summary>
    /// The end panel's second child must carry a Text component, here and wherever the panel
    /// message is set.
    /// </summary>
    private void LoadhistoryFail(string response)
    {
        endPanel.transform.GetChild(1).GetComponent<Text>().text = "Error Loading History!\nPlease try again later.";
        endPanel.SetActive(true);
    }
    
    void Update()
    {
        
        if (isReady && !endSequence)
        {
            if (currentIndex >= sequence.param.Count) // Check if replay is finished
            {
                endSequence = true;
                Debug.Log("Replay ended!");
                endPanel.SetActive(true);
                endPanel.transform.GetChild(1).GetComponent<Text>().text = "Move history completed!";
                return;
            }
            // Both the replay clock and the countdown advance by frame time times replaySpeed,
            // e.g. at 2x a 0.02 s frame adds 0.04.
            timer += Time.deltaTime*replaySpeed;
            if(gameMode == "timeTrial")
            {
                timerInTimetrial -= Time.deltaTime*replaySpeed;
                timerTimeTrial.text = timerInTimetrial.ToString("F2");
            }
            
            // Groups are taken by position in the dictionary's enumeration order, and only one
            // group fires per frame, so several groups that are already due play over consecutive
            // frames.
            if (timer > sequence.param.ElementAt(currentIndex).Key) // Process next action
            {
                foreach (var param in sequence.param.ElementAt(currentIndex).Value) 
                {
                    
                    // For marker actions g carries the time limit, lap number or weather code,
                    // depending on act.
                    if(param.act == "StartTimeTrial")
                    {
                        hideBots();
                        lapText.transform.parent.gameObject.SetActive(false);
                        gameMode = "timeTrial";
                        var timeLimit = param.g;
                        // A limit of 0 or less falls back to six seconds per child of the Track
                        // object, e.g. 10 children give 60.
                        if(timeLimit <= 0)
                        {
                            timeLimit = GameObject.Find("Track").transform.childCount * 6;
                        }
                        timerInTimetrial = timeLimit;
                        timerTimeTrial.transform.parent.gameObject.SetActive(true);
                        WeatherUI(0);
                    }
                    else if(param.act == "StartRace")
                    {
                        showBots();
                        lapText.text = "Lap\n1";
                        lapText.transform.parent.gameObject.SetActive(true);
                        timerTimeTrial.transform.parent.gameObject.SetActive(false);
                        WeatherUI(0);
                        gameMode = "race";
                    }
                    else if(param.act == "lap_complete")
                    {
                        lapText.text = "Lap\n"+param.g;
                    }
                    else if(param.act == "weather")
                    {
                        WeatherUI(param.g);
                    }

                    // A marker event whose name has no spawned car stops here; for a known player
                    // only a code listed in movementActions moves the car.
                    string pName = param.PN;
                    if (playersInGame.ContainsKey(pName))
                    {
                        if (movementActions.Contains(param.act)) // Trigger animation
                        {
                            playersInGame[pName].GetComponent<MovementController>().MoveFromTo(param.PF, param.PT);
                            playersInGame[pName].GetComponent<MovementController>().RotateTo(param.RT);
                        }
                    }
                }
                currentIndex++;

            }
            ControlCamera();
        }
    }

    /// <summary>
    /// Seeds the start delay of -2 for timer and rebuilds the movement list with the same twelve
    /// codes as the field initializer.
    /// </summary>
    public GameSequenceManager()
    {
        timer = -2f;
        playersInGame = new Dictionary<string, GameObject>();
        List<string> movementActions = new List<string>();
        movementActions.Add("F");
        movementActions.Add("L");
        movementActions.Add("R");
        movementActions.Add("FL");
        movementActions.Add("FR");
        movementActions.Add("FU");
        movementActions.Add("FD");
        movementActions.Add("FLU");
        movementActions.Add("FLD");
        movementActions.Add("FRU");
        movementActions.Add("FRD");
        movementActions.Add("Crash");
        this.movementActions = movementActions;
        playSpeed = 1f;
        gameMode = "timeTrial";
    }

    /// <summary>
    /// Hides every car except the one keyed Player, for the time-trial part of the replay.
    /// </summary>
    void hideBots(){
        foreach (var entry in playersInGame) {
            if(entry.Key != "Player"){
                entry.Value.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows every car again, including those hidden by hideBots, when a race starts.
    /// </summary>
    void showBots(){
        foreach (var entry in playersInGame) {
            entry.Value.SetActive(true);
        }
    }

    /// <summary>
    /// A nonzero trackID downloads the track and continues in LoadTrackSuccess; ID 0 instantiates
    /// trackPrefab and spawns the cars at once. Either way AfterCreatingTrack runs only after the
    /// track exists.
    /// </summary>
    void InitializeLevel()
    {
        Debug.Log("Starting replay:");
        Debug.Log("Track: " + sequence.trackID);
        Debug.Log("Level: " + sequence.level);
        Debug.Log("SubLevel: " + sequence.subLevel);

       foreach (var entry in sequence.initPos)
        {
            Debug.Log(entry.Key + " at " + entry.Value);
        }
        
        if(sequence.trackID != 0)
        {
            LoadTrackWithID(sequence.trackID);
        }
        else
        {
            
            GameObject parentObject = GameObject.Find("Track");
            Instantiate(trackPrefab);
            AfterCreatingTrack();
        }
  
    }

    /// <summary>
    /// Spawns each recorded player from opponentObject, turns off its BotController readiness and
    /// adds a MovementController so the replay drives it; the Rigidbody and SphereCollider are
    /// removed so only recorded moves position the car.
    /// </summary>
    public void AfterCreatingTrack(){
        // Process each player
        foreach (var playerName in sequence.players)
        {
            
            GameObject playerObject = Instantiate(opponentObject);
            playerObject.GetComponent<BotController>().isReady = false;
            playerObject.AddComponent<MovementController>(); 
            // Player keeps red; other players take blue, green, grey, orange, white and yellow in
            // order of appearance, and a seventh or later one matches no case and stays red.
            // colorID is a field, so the count carries over between calls.
            var colorString = "red";
            if(playerName != "Player")
            {
                switch (colorID)
                {
                    case 0:
                        colorString = "blue";
                        break;
                    case 1:
                        colorString = "green";
                        break;
                    case 2:
                        colorString = "grey";
                        break;
                    case 3:
                        colorString = "orange";
                        break;
                    case 4:
                        colorString = "white";
                        break;
                    case 5:
                        colorString = "yellow";
                        break;
                }
                colorID ++;
            }
            // The texture comes from Resources/colors/<name> and goes on the first material of the
            // body, back wing and front wing.
            Texture texture = Resources.Load("colors/"+colorString) as Texture;
            playerObject.transform.Find("CR/Car_2/CarBody").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;
            playerObject.transform.Find("CR/Car_2/Backwing").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;
            playerObject.transform.Find("CR/Car_2/Frontwing").GetComponent<MeshRenderer>().materials[0].mainTexture = texture;
            // Dictionary.Add throws on a repeated name, so names in sequence.players must be
            // unique.
            playersInGame.Add(playerName, playerObject);
            Destroy(playerObject.GetComponent<Rigidbody>());
            Destroy(playerObject.GetComponent<SphereCollider>());
            // A player listed in initPos must also be in initRot, or the indexer throws; players
            // without a start position keep the spawned pose.
            if (sequence.initPos.ContainsKey(playerName)) 
            {
                playerObject.transform.position = sequence.initPos[playerName]; 
                playerObject.transform.rotation = sequence.initRot[playerName];
            }
        }
        foreach(var x in playersInGame.Keys){
            Debug.Log("Player: "+ x);
        }
        // Set last so Update begins playback only after all cars are configured.
        isReady = true;
    }

    /// <summary>
    /// Clears everything under the Track object before the download, so the track built in
    /// LoadTrackSuccess takes its place.
    /// </summary>
    public void LoadTrackWithID(int trackID)
    {
        GameObject parentObject = GameObject.Find("Track");
        foreach (Transform child in parentObject.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        Loading_Panel.SetActive(true);
        InfoControl.webAPIServives.GetTrackWithID(trackID, LoadTrackSuccess, LoadTrackFail);
    }

    /// <summary>
    /// An empty reply only hides the loader, leaving isReady false so the replay never starts.
    /// Otherwise the detail node is turned back into JSON text for JsonUtility, its tokens go to
    /// TrackManager to build the track, the boundary is placed, and the Track object gets a fixed
    /// scale, height and yaw before the cars are spawned.
    /// </summary>
    private void LoadTrackSuccess(string trackData)
    {
        Loading_Panel.SetActive(false);
        if(trackData=="")
        {
            return;
        }
        var resultJson = JSON.Parse(trackData);
        string details = resultJson["detail"].ToString();
        print(details);
        TrackInfoReceiver trackInfo = JsonUtility.FromJson<TrackInfoReceiver>(details);
        Debug.Log(trackInfo.track_tokens.Count);
        TrackInfo trackInfoReceiver = new TrackInfo();
        trackInfoReceiver.track_tokens = trackInfo.track_tokens;
        gameObject.GetComponent<TrackManager>().LoadTrack(trackInfoReceiver);
        InfoControl.trackID = trackInfo.track_id;
        var parentObject = GameObject.Find("Track");
        CreateBoundary.self.placeBoundaryTiles(null);
        parentObject.transform.localScale = new Vector3(59, 59, 59);
        parentObject.transform.position = new Vector3(0, 0.59f, 0);
        parentObject.transform.eulerAngles = new Vector3(0, 30, 0);
        AfterCreatingTrack();
    }

    private void LoadTrackFail(string errorMessage)
    {
        Debug.LogError(errorMessage);
        Loading_Panel.SetActive(false);
        endPanel.transform.GetChild(1).GetComponent<Text>().text = "Error Loading Track!\nPlease try again later.";
        endPanel.SetActive(true);
    }

    /// <summary>
    /// Codes 1, 2 and 3 show rain, cloud and sun and 0 hides the indicator; any other value leaves
    /// the image as it is. SetNativeSize runs in every case.
    /// </summary>
    public void WeatherUI(int WeatherNo)
    {
        switch (WeatherNo)
        {
            case 0:
                WeatherIndicator_IMG.gameObject.SetActive(false);
                break;
            case 1:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Rain_SP;
                break;
            case 2:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Cloud_SP;
                break;
            case 3:
                WeatherIndicator_IMG.gameObject.SetActive(true);
                WeatherIndicator_IMG.sprite = Sun_SP;
                break;
        }
        WeatherIndicator_IMG.SetNativeSize();
    }

    /// <summary>
    /// Centers the camera over the bounding box of all active cars on the X/Z plane and raises it
    /// by the larger box side plus 0.2, with a floor of 3.5. Example: cars at (0,0) and (2,1) give
    /// size 2, raised to 3.5, and a target of (1, 3.7, 0.5).
    /// </summary>
    private void ControlCamera()
    {
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float minX = float.MaxValue;
        float minY = float.MaxValue;
        // 遍历每辆车
        foreach (var entry in playersInGame) {
            GameObject carGameObject = entry.Value;
            // 检查车是否可见
            if(carGameObject.activeSelf)
            {
                // 更新X和Y的最大值和最小值
                if (carGameObject.transform.position.x > maxX) maxX = carGameObject.transform.position.x;
                if (carGameObject.transform.position.z > maxY) maxY = carGameObject.transform.position.z;
                if (carGameObject.transform.position.x < minX) minX = carGameObject.transform.position.x;
                if (carGameObject.transform.position.z < minY) minY = carGameObject.transform.position.z;
            }
        }
        // 计算水平和垂直大小
        float horizontalSize = maxX - minX;
        float verticalSize = maxY - minY;
        // 计算中心点
        float centerX = (minX + maxX) / 2;
        float centerY = (minY + maxY) / 2;
        // 选择较大的尺寸，以确保所有车都可以被看到
        var size = (horizontalSize > verticalSize) ? horizontalSize : verticalSize;
        if(size < 3.5f)
        {
            size = 3.5f;
        }
        // 计算目标位置和获取当前位置
        Vector3 targetPosition = new Vector3(centerX, 0, centerY);
        
        // 平滑移动摄像头
        Vector3 currentPosition = viewCamera.transform.position;
        // Lerp covers a fraction deltaTime*2*replaySpeed of the remaining distance each frame, so
        // the camera eases toward the target and follows faster at higher replay speeds.
        Vector3 endPosition = Vector3.Lerp(currentPosition, targetPosition + new Vector3(0, 0.2f+size, 0), Time.deltaTime * 2 * replaySpeed);
        viewCamera.transform.position = endPosition;
        viewCamera.transform.LookAt(endPosition);
    }
    
    /// <summary>
    /// Resets the time scale to 1 so the loaded scene does not start paused or sped up.
    /// </summary>
    public void LoadLevel(int level)
    {
        Time.timeScale = 1;
        LoadingScreenManager.LoadScene(level);
    }
}
