/*
 * Fills a player panel through UI_Update with name, color, portrait, games played, win rate, team
 * logo and team name. FixedUpdate separately counts tokenTimer down to zero and shows the whole
 * seconds left.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TrackBuilding_UI : MonoBehaviour
{
    [SerializeField] TMP_Text tokenTimer_Text;
    [SerializeField] TMP_Text playerName_Text;
    [SerializeField] Image playerColor_Image;
    [SerializeField] Image playerProfile_Image;
    [SerializeField] TMP_Text totalGamesPlayed_Text;
    [SerializeField] TMP_Text winRate_Text;
    [SerializeField] Image teamLogo_Image;
    [SerializeField] TMP_Text teamName_Text;
    public float tokenTimer = 0;
    public GameObject spectatorChat;

    void FixedUpdate()
    {
        // Setting tokenTimer from outside starts the countdown. Once it reaches zero the text
        // stops updating and keeps its last value, "0sec".
        if (tokenTimer > 0)
        {
            tokenTimer -= Time.fixedDeltaTime;
            tokenTimer = Mathf.Max(tokenTimer, 0);
            // Ceil rounds up, so 2.3 seconds left reads "3sec", and "0sec" appears only when the
            // timer reaches zero.
            tokenTimer_Text.text = "<size=20>SECs to\nplace Token</size>\n"+Mathf.Ceil(tokenTimer).ToString("F0") + "sec";
        }
    }

    public void UI_Update(string playerName, Color playerColor, Sprite playerProfile, int totalGamesPlayed, float winRate, Sprite teamLogo, string teamName)
    {
        playerName_Text.text = playerName;
        playerColor_Image.color = playerColor;
        playerProfile_Image.sprite = playerProfile;
        totalGamesPlayed_Text.text = "<size=20>Total\nGames Played</size>\n"+totalGamesPlayed.ToString();
        // F2 keeps two decimals and the value is shown as given, not scaled, so 66.666 reads
        // "66.67%".
        winRate_Text.text = "<size=20>Win Percentage</size>\n"+winRate.ToString("F2") + "%";
        teamLogo_Image.sprite = teamLogo;
        teamName_Text.text = teamName;
    }
}
