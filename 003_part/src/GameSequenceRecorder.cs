/*
 * Captures a race as timestamped groups of actions and converts it to and from JSON for storage
 * and replay. GameParams holds one action of one player and normalizes its action code on
 * construction, which also happens when records are read back. GameSequenceRecorder collects the
 * players, their start positions and rotations, and the action groups keyed by timestamp.
 * Serialize builds the JSON by string concatenation, and the static Deserialize reads it back with
 * SimpleJSON into a new recorder.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;
using SimpleJSON;


[Serializable]
public class GameParams
{
    public string PN = ""; // Player's Name
    public Vector3 PF; // From position
    public Vector3 PT; // To position
    public Quaternion RF; // From rotation
    public Quaternion RT; // To rotation
    /// <summary>
    /// Action code, held in the short form produced by translateAction.
    /// </summary>
    public string act = "";
    /// <summary>
    /// Integer payload whose meaning depends on act; the replay reads it as time limit, lap number
    /// or weather code for marker actions.
    /// </summary>
    public int g =1;
    /// <summary>
    /// The action passes through translateAction, so a code already in short form is stored
    /// unchanged.
    /// </summary>
    public GameParams(string pName, Vector3 fromPos, Vector3 toPos, Quaternion fromRot, Quaternion toRot, string action, int currentGear)
    {
        this.PN = pName;
        this.PF = fromPos;
        this.PT = toPos;
        this.RF = fromRot;
        this.RT = toRot;
        this.act = translateAction(action);
        this.g = currentGear;
    }

    /// <summary>
    /// Writes each component rounded to three decimals, e.g. 1.23456 becomes 1.235; the numbers use
    /// the invariant culture's format.
    /// </summary>
    public string Serialize()
    {
        // Produces one flat JSON object, e.g.
        // {"PN":"Player","PF":{"x":1.235,"y":0,"z":2},...,"act":"F","g":1}; PN and act are
        // inserted exactly as held.
        string json = "{";
        json += "\"PN\":\"" + this.PN + "\",";
        json += "\"PF\":{";
            json += "\"x\":" + (Mathf.Round(this.PF.x * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"y\":" + (Mathf.Round(this.PF.y * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"z\":" + (Mathf.Round(this.PF.z * 1000f)/1000).ToString(CultureInfo.InvariantCulture);
        json += "},";
        json += "\"PT\":{";
            json += "\"x\":" + (Mathf.Round(this.PT.x * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"y\":" + (Mathf.Round(this.PT.y * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"z\":" + (Mathf.Round(this.PT.z * 1000)/1000).ToString(CultureInfo.InvariantCulture);
        json += "},";
        json += "\"RF\":{";
            json += "\"x\":" + (Mathf.Round(this.RF.x * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"y\":" + (Mathf.Round(this.RF.y * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"z\":" + (Mathf.Round(this.RF.z * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"w\":" + (Mathf.Round(this.RF.w * 1000)/1000).ToString(CultureInfo.InvariantCulture);
        json += "},";
        json += "\"RT\":{";
            json += "\"x\":" + (Mathf.Round(this.RT.x * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"y\":" + (Mathf.Round(this.RT.y * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"z\":" + (Mathf.Round(this.RT.z * 1000)/1000).ToString(CultureInfo.InvariantCulture) + ",\"w\":" + (Mathf.Round(this.RT.w * 1000)/1000).ToString(CultureInfo.InvariantCulture);
        json += "}";
        json += ",\"act\":\"" + this.act + "\"";
        json += ",\"g\":" + this.g.ToString();
        json += "}";
        
        return json;
    }

    /// <summary>
    /// Maps long names and the L1, R1, L2 and R2 codes to short codes, e.g. forwardLeft or L1
    /// become FL and L2 becomes L; any other string, such as StartRace, is returned as is.
    /// </summary>
    string translateAction(string act)
    {
        switch(act){
            case "forward":
            case "F":
                return "F";
            
            case "left":
            case "L2":
                return "L";
            
            case "right":
            case "R2":
                return "R";
            
            case "forwardLeft":
            case "L1":
                return "FL";
            
            case "forwardRight":
            case "R1":
                return "FR";
            
            case "forwardUp":
                return "FU";
            
            case "forwardDown":
                return "FD";
            
            case "forwardRightUp":
                return "FRU";
            
            case "forwardLeftUp":
                return "FLU";
            
            case "forwardRightDown":
                return "FRD";

            case "forwardLeftDown":
                return "FLD";
            
            default:
                return act;
        }
    }
}

[Serializable]
public class GameSequenceRecorder
{
    // 一次游戏记录
    public int level;
    public int subLevel;
    public int trackID;
    public int gameID;
    public List<string> players = new List<string>();
    public Dictionary<string, Vector3> initPos = new Dictionary<string, Vector3>();
    public Dictionary<string, Quaternion> initRot = new Dictionary<string, Quaternion>(); // Player and their initial rotation
    /// <summary>
    /// Each timestamp key in seconds maps to every action recorded at exactly that time; the replay
    /// walks these groups in enumeration order.
    /// </summary>
    public Dictionary<float, List<GameParams>> param = new Dictionary<float, List<GameParams>>(); // timestamp 和参数列表
    /// <summary>
    /// Offset added to every timestamp recorded after SetTimetrialTime is called.
    /// </summary>
    private float timeTrialTime = 0;

    // 添加游戏步骤
    public void AddGameSequence(string pName, Vector3 fromPos, Vector3 toPos, Quaternion fromRot, Quaternion toRot, string action, int gear)
    {
        // These actions are dropped and never stored.
        if(action == "S" || action == "B" ||action == "TV" || action=="SP" || action == "RightMirror" || action == "LeftMirror" || action == "ResetMirror"){
            return;
        }
            
        // Example: with an offset of 30 and 2.5 s since level load the key is 32.5; actions with
        // an identical key join the same list.
        float timeSinceLevelLoad = Time.timeSinceLevelLoad+timeTrialTime;
        if (param.ContainsKey(timeSinceLevelLoad))
        {
            param[timeSinceLevelLoad].Add(new GameParams(pName, fromPos, toPos, fromRot, toRot, action, gear)); // 如果时间戳存在，添加到列表
        }
        else
        {
            param.Add(timeSinceLevelLoad, new List<GameParams>{new GameParams(pName, fromPos, toPos, fromRot, toRot, action, gear)}); // 否则，为这个时间戳创建一个新列表
        }
        // An empty name still records the action but adds no player entry.
        if(pName != "")
            AddPlayer(pName);
    }
    
    // 用于记录玩家
    public void AddPlayer(string gamePlayer)
    {
        // Keeps players free of duplicates; the replay adds each name to a dictionary, which
        // rejects repeats.
        if (!players.Contains(gamePlayer))
        {
            players.Add(gamePlayer);
        }
    }

    // 用于记录玩家初始位置
    public void AddPlayerInitPos(string playerName, Vector3 position)
    {
        // A later call for the same player replaces the earlier value; AddPlayerInitRot behaves
        // the same way.
        if (initPos.ContainsKey(playerName))
        {
            initPos[playerName] = position;
        }
        else
        {
            initPos.Add(playerName, position);
        }
    }
    
    // 用于记录玩家初始旋转
    public void AddPlayerInitRot(string playerName, Quaternion rotation)
    {
        if (initRot.ContainsKey(playerName))
        {
            initRot[playerName] = rotation;
        }
        else
        {
            initRot.Add(playerName, rotation);
        }
    }

    public void SetTimetrialTime(float t)
    {
        timeTrialTime = t;
    }

    // 序列化为Json
    public string Serialize()
    {
        // Layout: level, subLevel, trackID and gameID, then players as a string array, initPos and
        // initRot as arrays of key/value objects, and param as an array of time/data objects with
        // the time written as a quoted string.
        string json = "{\"level\":"+this.level+",";
        json += "\"subLevel\":" + this.subLevel + ",";
        json += "\"trackID\":" + this.trackID + ",";
        json += "\"gameID\":" + this.gameID + ",";
            json += "\"players\":[";
            string playerJson = "";
            foreach (var player in players)
            {
                if (playerJson != "")
                    playerJson += ",";
                playerJson += "\"" + player + "\"";
            }
            json += playerJson + "],";

            json += "\"initPos\":[";
            string initPosJson = "";
            foreach (var entry in initPos)
            {
                if (initPosJson != "")
                    initPosJson += ",";
                // JsonUtility.ToJson writes the public x, y and z fields of the vector (x, y, z, w
                // for a quaternion), the shape Deserialize reads back.
                initPosJson += "{\"key\":\"" + entry.Key + "\",\"value\":" + JsonUtility.ToJson(entry.Value) + "}";
            }
            json += initPosJson;
            json += "],";

            json += "\"initRot\":[";
            string initRotJson = "";
            foreach (var entry in initRot)
            {
                if (initRotJson != "")
                    initRotJson += ",";
                initRotJson += "{\"key\":\"" + entry.Key + "\",\"value\":" + JsonUtility.ToJson(entry.Value) + "}";
            }
            json += initRotJson;
            json += "],";
            
            json += "\"param\":[";
            string paramJson = "";
            foreach (var entry in param)
            {
                if (paramJson != "")
                    paramJson += ",";
                paramJson += "{\"time\":\"" + entry.Key.ToString() + "\", \"data\":[";
                string paramData = "";
                foreach (var param in entry.Value)
                {
                    if (paramData != "")
                        paramData += ",";
                    // Each action goes through GameParams.Serialize, so positions and rotations
                    // are rounded to three decimals.
                    paramData += param.Serialize();
                }
                paramJson += paramData + "]}";
            }
            json += paramJson;
            json += "]";
        json += "}";
        return json;
    }

    /// <summary>
    /// The lists are filled first and the four header numbers last, inside a try: a failing parse
    /// logs the stack trace and leaves that field and those after it at 0, e.g. a bad trackID also
    /// leaves gameID at 0, and a trackID of 0 makes the replay use the local track prefab.
    /// </summary>
    public static GameSequenceRecorder Deserialize(string json){
        var gameSequenceRecorder = new GameSequenceRecorder();
        var jsonData = JSON.Parse(json);
        Debug.Log(jsonData["level"].Value);
            foreach (string player in jsonData["players"].Values)
            {
                gameSequenceRecorder.players.Add(player);
            }

            foreach (JSONNode playerInitPos in jsonData["initPos"].Values)
            {
                string key = playerInitPos["key"];
                // Start values are parsed with the invariant culture; a repeated key keeps the
                // last value.
                Vector3 value = new Vector3(float.Parse(playerInitPos["value"]["x"].Value, CultureInfo.InvariantCulture), float.Parse(playerInitPos["value"]["y"].Value, CultureInfo.InvariantCulture), float.Parse(playerInitPos["value"]["z"].Value, CultureInfo.InvariantCulture));
                if (gameSequenceRecorder.initPos.ContainsKey(key))
                {
                    gameSequenceRecorder.initPos[key] = value;
                }
                else
                {
                    gameSequenceRecorder.initPos.Add(key, value);
                }
            }

            foreach (JSONNode playerInitRot in jsonData["initRot"].Values)
            {
                string key = playerInitRot["key"];
                Quaternion value = new Quaternion(float.Parse(playerInitRot["value"]["x"].Value, CultureInfo.InvariantCulture), float.Parse(playerInitRot["value"]["y"].Value, CultureInfo.InvariantCulture), float.Parse(playerInitRot["value"]["z"].Value, CultureInfo.InvariantCulture), float.Parse(playerInitRot["value"]["w"].Value, CultureInfo.InvariantCulture));
                if (gameSequenceRecorder.initRot.ContainsKey(key))
                {
                    gameSequenceRecorder.initRot[key] = value;
                }
                else
                {
                    gameSequenceRecorder.initRot.Add(key, value);
                }
            }
            
            foreach(JSONNode param in jsonData["param"].Values){
                // Dictionary.Add throws if two entries carry the same time value.
                float gp_time = float.Parse(param["time"]);
                List<GameParams> gp_param = new List<GameParams>();
                foreach(JSONNode gameparam in param["data"].Values){
                    // Coordinates are converted from the JSON nodes to floats implicitly, while g
                    // must parse as an int.
                    GameParams gp = new GameParams(gameparam["PN"], 
                        new Vector3(gameparam["PF"]["x"], gameparam["PF"]["y"], gameparam["PF"]["z"]),
                        new Vector3(gameparam["PT"]["x"], gameparam["PT"]["y"], gameparam["PT"]["z"]),
                        new Quaternion(gameparam["RF"]["x"], gameparam["RF"]["y"], gameparam["RF"]["z"], gameparam["RF"]["w"]),
                        new Quaternion(gameparam["RT"]["x"], gameparam["RT"]["y"], gameparam["RT"]["z"], gameparam["RT"]["w"]),
                        gameparam["act"],
                        int.Parse(gameparam["g"]));
                    gp_param.Add(gp);
                }
                gameSequenceRecorder.param.Add(gp_time, gp_param);
            }
        try{
            gameSequenceRecorder.level = int.Parse((string)jsonData["level"]);
            gameSequenceRecorder.subLevel = int.Parse((string)jsonData["subLevel"]);
            gameSequenceRecorder.trackID = int.Parse((string)jsonData["trackID"]);
            gameSequenceRecorder.gameID = int.Parse((string)jsonData["gameID"]);
        }catch(Exception e)
        {
            Debug.Log(e.StackTrace);
        }
        
        return gameSequenceRecorder;
    }
}
