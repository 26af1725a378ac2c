/*
 * Holds one tournament's details, shows its title and start in a row, and builds a rich-text
 * description of its format and prizes. UpdateRowUI fills the row's first two child Text
 * components and then calls InfoButton, which writes the description into descriptionText.
 * EnterButton records the format ID in Communication.InfoControl before asking gpscript to check
 * rooms for tID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GPE_Tournament_Obj : MonoBehaviour
{
    public GPE_Interface gpscript;
    public Text descriptionText;

    [Space(10)]
    public int tID = 0;
    public int formateID;
    public string tFormate;
    public string tTitle;
    public string tDescription;
    public string tStartDate;
    public string tStartTime;
    public string tEndDate;
    
    public string[] prizes_Qualification;
    public string[] prizes_1_8;
    public string[] prizes_1_4;
    public string[] prizes_SemiFinale;
    public string[] prizes_Finale;
    /// <summary>
    /// One comma-separated prize string per stage, in stage order; the number of entries picks the
    /// stage layout in InfoButton.
    /// </summary>
    public List<string> allPrizeInfo = new List<string>();    
    [TextArea] public string finalText;
    

    /// <summary>
    /// Child 0 must hold the title Text and child 1 the date Text; the description is rebuilt as
    /// well, so it is ready before the info panel is shown.
    /// </summary>
    public void UpdateRowUI()
    {
        transform.GetChild(0).GetComponent<Text>().text = tTitle;
        transform.GetChild(1).GetComponent<Text>().text = tStartDate + " | " + tStartTime;
       
        InfoButton();
    }

    public void InfoButton()
    {
        finalText = "<color=lime>Torunament Title : " + tTitle + "</color>\n\n";
        finalText += tDescription + "\n\n";
        finalText += "GrandPrix format : " + tFormate + "\n\n";

        // 3 entries are qualification, semi-final and final; 4 add a 1/4 stage; 5 add a 1/8 stage
        // before that. Any other count adds no prize lines. A stage whose string is empty splits
        // to a single empty element and is skipped. A non-empty one needs at least three
        // comma-separated values, read as 1st, 2nd and 3rd prize, e.g. "A,B,C".
        switch (allPrizeInfo.Count)
        {            
            case 3:
                prizes_Qualification = allPrizeInfo[0].Split(',');
                prizes_SemiFinale = allPrizeInfo[1].Split(',');
                prizes_Finale = allPrizeInfo[2].Split(',');

                // In the three-stage layout the qualification lines are fixed coupon text; the
                // list's values only decide whether they appear.
                if (prizes_Qualification[0] != "")
                {
                    finalText += "\nQualification 1st Prize: 50% Coupon";
                    finalText += "\nQualification 2nd Prize: 33% Coupon";
                    finalText += "\nQualification 3rd Prize: 25% Coupon";
                }
                if (prizes_SemiFinale[0] != "")
                {
                    finalText += "\n\nSemi 1st Prize: " + prizes_SemiFinale[0];
                    finalText += "\nSemi 2nd Prize: " + prizes_SemiFinale[1];
                    finalText += "\nSemi 3rd Prize: " + prizes_SemiFinale[2];     
                }
                if (prizes_Finale[0] != "")
                {
                    finalText += "\n\nFinale 1st Prize: " + prizes_Finale[0];
                    finalText += "\nFinale 2nd Prize: " + prizes_Finale[1];
                    finalText += "\nFinale 3rd Prize: " + prizes_Finale[2];                    
                }
                
                break;

            case 4:
                prizes_Qualification = allPrizeInfo[0].Split(',');
                prizes_1_4 = allPrizeInfo[1].Split(',');
                prizes_SemiFinale = allPrizeInfo[2].Split(',');
                prizes_Finale = allPrizeInfo[3].Split(',');

                if (prizes_Qualification[0] != "")
                {
                    finalText += "\nQualification 1st Prize: " + prizes_Qualification[0];
                    finalText += "\nQualification 2nd Prize: " + prizes_Qualification[1];
                    finalText += "\nQualification 3rd Prize: " + prizes_Qualification[2];
                }
                if(prizes_1_4[0] != "")
                {
                    finalText += "\n1/4 1st Prize: " + prizes_1_4[0];
                    finalText += "\n1/4 2nd Prize: " + prizes_1_4[1];
                    finalText += "\n1/4 3rd Prize: " + prizes_1_4[2];
                }
                if(prizes_SemiFinale[0] != "")
                { 
                    finalText += "\nSemi 1st Prize: " + prizes_SemiFinale[0];
                    finalText += "\nSemi 2nd Prize: " + prizes_SemiFinale[1];
                    finalText += "\nSemi 3rd Prize: " + prizes_SemiFinale[2];
                }
                if(prizes_Finale[0] != "")
                { 
                    finalText += "\nFinale 1st Prize: " + prizes_Finale[0];
                    finalText += "\nFinale 2nd Prize: " + prizes_Finale[1];
                    finalText += "\nFinale 3rd Prize: " + prizes_Finale[2];
                }
                break;

            case 5:
                prizes_Qualification = allPrizeInfo[0].Split(',');
                prizes_1_8 = allPrizeInfo[1].Split(',');
                prizes_1_4 = allPrizeInfo[2].Split(',');
                prizes_SemiFinale = allPrizeInfo[3].Split(',');
                prizes_Finale = allPrizeInfo[4].Split(',');

                if (prizes_Qualification[0] != "")
                {
                    finalText += "\nQualification 1st Prize: " + prizes_Qualification[0];
                    finalText += "\nQualification 2nd Prize: " + prizes_Qualification[1];
                    finalText += "\nQualification 3rd Prize: " + prizes_Qualification[2];
                }
                if(prizes_1_8[0] != "")
                {
                    finalText += "\n1/8 1st Prize: " + prizes_1_8[0];
                    finalText += "\n1/8 2nd Prize: " + prizes_1_8[1];
                    finalText += "\n1/8 3rd Prize: " + prizes_1_8[2];
                }
                if(prizes_1_4[0] != "")
                {
                    finalText += "\n1/4 1st Prize: " + prizes_1_4[0];
                    finalText += "\n1/4 2nd Prize: " + prizes_1_4[1];
                    finalText += "\n1/4 3rd Prize: " + prizes_1_4[2];
                }
                if (prizes_SemiFinale[0] != "")
                {
                    finalText += "\nSemi 1st Prize: " + prizes_SemiFinale[0];
                    finalText += "\nSemi 2nd Prize: " + prizes_SemiFinale[1];
                    finalText += "\nSemi 3rd Prize: " + prizes_SemiFinale[2];
                }
                if (prizes_Finale[0] != "")
                {
                    finalText += "\nFinale 1st Prize: " + prizes_Finale[0];
                    finalText += "\nFinale 2nd Prize: " + prizes_Finale[1];
                    finalText += "\nFinale 3rd Prize: " + prizes_Finale[2];
                }
                break;                
        } 
        descriptionText.text = finalText;
    }

    public void EnterButton()
    {
        // The format ID is stored first, so it is already set when checkRooms runs.
        Communication.InfoControl.GPE_formateID = formateID;
        gpscript.checkRooms(tID);
    }
}
