using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The sponsor teams players can race for, loaded from the game's web API together with their logo
/// and car livery images.
/// </summary>
public class TeamSponsors : MonoBehaviour
{
    private const string teamsURL = "https://admin.game-service.example/api/teams/list";

    public List<Team> teams = new List<Team>();
    private bool isLoading;

    void Start()
    {
        LoadTeamSponsers();
    }

    /// <summary>
    /// An id with no loaded team gives a blank team (no name, logo or car map), so a car keeps its
    /// own look.
    /// </summary>
    public Team GetSponsorWithID(int id)
    {
        Team team = teams.Find(t => t.id == id);
        return team ?? new Team { id = id };
    }

    /// <summary>
    /// Does nothing while a load is running. teams is replaced only once every image has arrived.
    /// </summary>
    public void LoadTeamSponsers()
    {
        if (!isLoading)
        {
            StartCoroutine(LoadTeams());
        }
    }

    IEnumerator LoadTeams()
    {
        isLoading = true;
        WWW www = new WWW(teamsURL);
        yield return www;

        JSONNode response = string.IsNullOrEmpty(www.error) ? JSON.Parse(www.text) : null;
        if (response != null && response["status"].Value == "success")
        {
            List<Team> loaded = new List<Team>();
            foreach (JSONNode data in response["teams"].Values)
            {
                Team team = new Team
                {
                    id = IntOf(data["id"]),
                    name = data["name"].Value,
                    url = data["url"].Value,
                    team_event = IntOf(data["team_event"]),
                    team_room = IntOf(data["team_room"]),
                    team_grandPrix = IntOf(data["team_grandPrix"]),
                    team_bootcamp = IntOf(data["team_bootcamp"])
                };

                // Every listed team's logo is drawn, so a team without one is left out; the car
                // map is optional.
                string logoURL = data["logo"].Value;
                if (logoURL == "")
                {
                    continue;
                }
                WWW logo = new WWW(logoURL);
                yield return logo;
                if (!string.IsNullOrEmpty(logo.error))
                {
                    continue;
                }
                team.logo = logo.texture;

                string carMapURL = data["car_map"].Value;
                if (carMapURL != "")
                {
                    WWW carMap = new WWW(carMapURL);
                    yield return carMap;
                    if (string.IsNullOrEmpty(carMap.error))
                    {
                        team.carMap = carMap.texture;
                    }
                }

                loaded.Add(team);
            }
            teams = loaded;
        }
        else
        {
            Debug.Log("<color=red>Team Sponsors Fail: </color>" + (www.error ?? www.text));
        }
        isLoading = false;
    }

    private static int IntOf(JSONNode node)
    {
        int value;
        int.TryParse(node.Value, out value);
        return value;
    }
}
