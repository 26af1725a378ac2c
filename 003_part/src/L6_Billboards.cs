/*
 * Fills each billboard for the given lap from a fixed per-lap table, showing either a texture
 * loaded from Resources or a text message on a black backing.
 */
using System.Collections.Generic;
using UnityEngine;

public class L6_Billboards : MonoBehaviour
{
    public GameObject[] billboards;
    public Texture Black_Texture;
    /// <summary>
    /// Keys are lap numbers 1 to 3, each holding 11 entries in billboard order. An entry starting
    /// with img names a texture; any other entry is shown as text, with \n breaking the line.
    /// </summary>
    private Dictionary<int, string[]> billboardTexts = new Dictionary<int, string[]>()
    {
        // Lap 1
        {1, new string[]{ "img_extraturn","Your TeamCaptain can teach\nYou how to use StratParts ", "The StratParts tunes the \nrace cars driving abilities", "img_weather3", "img_turbospeed","img_santander", "img_cocacola","Beat the robot and You \n win 6.000 ChaseCredits", "img_rolex", "img_rolex", "All actions in one move \n turn is within 6 seconds"}},
        // Lap 2
        {2, new string[]{ "500 ChaseCredits are issued\n by passing ad billboards"  , "img_turbogear", "img_turbobrake", "img_rolex","img_removecurb","img_cocacola", "img_rolex", "img_santander", "img_cocacola", "img_rolex", "Go to pit to refuel, \nchange tires and repair motor"}},
        // Lap 3
        {3, new string[]{ "img_motorrepair","img_cocacola","Your garage is accessible\n from main menu","img_extrafuel","Now try the DoubleTurn \n for passing steep curves","img_santander","Invite Your friends\n to play ChaseRace","img_cocacola","In the next level You \ncan get Your RaceLicense","Practice and learn Your \nStratParts in this level ","StratParts are for sale \nat the local Merchandizer"}}
    };
   

    public void Update_BillBoard_Text(int PlayerLapNo)
    {
        Debug.Log("Lap: " + PlayerLapNo);
        // Laps below 1, including 0, leave every board as it was.
        if(PlayerLapNo < 1)
        {
            return;
        }
        else
        {
            int i = 0;
            foreach (GameObject _billboard in billboards)
            {
                try
                {
                    // A lap with no key throws here. The catch logs it for every billboard.
                    string billboardText = billboardTexts[PlayerLapNo][i];

                    if (billboardText.StartsWith("img"))
                    {
                        // The part after the first underscore becomes the texture name, so
                        // img_turbospeed loads textures/turbospeed, and a name with a second
                        // underscore would be cut off at it.
                        string[] _Arr = billboardText.Split("_".ToCharArray());
                        Debug.Log(_billboard.name);
                        // Resources.Load returns null for an unknown name and the as cast keeps
                        // that null, which leaves the board without a texture.
                        Texture Billboard_Texture = Resources.Load("textures/" + _Arr[1]) as Texture;
                        GameObject obj = _billboard.transform.Find("board/back").gameObject;
                        if(obj == null)
                            Debug.Log("No object");
                        obj.GetComponent<Renderer>().materials[0].mainTexture = Billboard_Texture;
                        // Text is cleared so an earlier lap's message does not remain on an image
                        // board.
                        _billboard.transform.Find("board/BillBoard_Txt").GetComponent<TextMesh>().text = "";
                    }
                    else
                    {
                        _billboard.transform.Find("board/BillBoard_Txt").GetComponent<TextMesh>().text = billboardTexts[PlayerLapNo][i];
                        // Text boards switch their back to Black_Texture so an earlier lap's image
                        // does not remain behind the text.
                        _billboard.transform.Find("board/back").GetComponent<Renderer>().materials[0].mainTexture = Black_Texture;
                    }
                }
                catch(System.Exception e)
                {
                    Debug.LogError(e.StackTrace);
                }
                i++;
                string[] lapTexts;
                // Once i reaches the lap's entry count the index wraps, so with 13 billboards the
                // 12th and 13th boards reuse entries 0 and 1.
                if (billboardTexts.TryGetValue(PlayerLapNo, out lapTexts) && i >= lapTexts.Length)
                {
                    i = 0;
                }
            }
        }
    }
}
