using UnityEngine;

/// <summary>
/// One sponsor team: its logo, the livery put on its racers' cars, its web page, and a flag (1 or
/// 0) for each mode the team takes part in.
/// </summary>
public class Team
{
    public int id;
    public string name;
    public Texture2D logo;
    public Texture2D carMap;
    public string url;
    public int team_event;
    public int team_room;
    public int team_grandPrix;
    public int team_bootcamp;
}
