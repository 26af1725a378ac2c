/*
 * Works out a tournament prize for a finishing position from a level number and a sub-level.
 * TournamentPrizeForLevel chooses the table by level: level 10 uses TeamCupRewards with fixed
 * amounts, and levels 12, 22 and 23 use GPE_Rewards, which reads its amounts from
 * Communication.InfoControl. Any other level, sub-level or position outside 1 to 3 gives 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalsaBex_Rewards : MonoBehaviour
{
    /// <summary>
    /// Example: level 10, sub-level 2, position 3 gives 36000, while level 11 gives 0 whatever the
    /// other arguments are.
    /// </summary>
    public static float TournamentPrizeForLevel (int level, int subLevel, int pos)
    {
        Debug.Log ("<color=lime>Calculating Tournament Prize For Level: " + level + ", sub Level: "+ subLevel + ", Player Position: "+ pos + "</color>");
        
        float _amount = 0;

        switch (level)
        {
            case 10:
                _amount = TeamCupRewards (subLevel, pos);
                break;
            
            case 12:
            case 22:
            case 23:
                _amount = GPE_Rewards (subLevel, pos);
                break;
        }


        return _amount;
    } // TournamentPrizeForLevel() END .........

    /// <summary>
    /// Fixed amounts rise with sub-level and fall with position, so sub-level 3 with position 1
    /// gives the largest, 540000. Positions or sub-levels other than 1 to 3 give 0.
    /// </summary>
    static float TeamCupRewards (int subLevel, int pos)
    {
        float _amount = 0;

        switch (subLevel)
        {
            case 1:
                if (pos == 1) {
                    _amount = 18000;
                }
                else if (pos == 2) {
                    _amount = 12000;
                }
                else if (pos == 3) {
                    _amount = 6000;
                }

                break;
            
            case 2:
                if (pos == 1) {
                    _amount = 72000;
                }
                else if (pos == 2) {
                    _amount = 54000;
                }
                else if (pos == 3) {
                    _amount = 36000;
                }

                break;
            
            case 3:
                if (pos == 1) {
                    _amount = 540000;
                }
                else if (pos == 2) {
                    _amount = 360000;
                }
                else if (pos == 3) {
                    _amount = 180000;
                }

                break;
        }

        return _amount;
    } // TeamCupRewards() END ...........

    /// <summary>
    /// All three sub-levels return the same three InfoControl values. The sub-level therefore only
    /// decides between a prize and 0, and the amount depends on position alone.
    /// </summary>
    static float GPE_Rewards (int subLevel, int pos)
    {
        float _amount = 0;

        switch (subLevel)
        {
            case 1:
                if (pos == 1) {
                    _amount = Communication.InfoControl.GPE_1st_Prize;
                }
                else if (pos == 2) {
                    _amount = Communication.InfoControl.GPE_2nd_Prize;
                }
                else if (pos == 3) {
                    _amount = Communication.InfoControl.GPE_3rd_Prize;
                }
                

                break;
            
            case 2:
                if (pos == 1) {
                    _amount = Communication.InfoControl.GPE_1st_Prize;
                }
                else if (pos == 2) {
                    _amount = Communication.InfoControl.GPE_2nd_Prize;
                }
                else if (pos == 3) {
                    _amount = Communication.InfoControl.GPE_3rd_Prize;
                }

                break;
            
            case 3:
                if (pos == 1) {
                    _amount = Communication.InfoControl.GPE_1st_Prize;
                }
                else if (pos == 2) {
                    _amount = Communication.InfoControl.GPE_2nd_Prize;
                }
                else if (pos == 3) {
                    _amount = Communication.InfoControl.GPE_3rd_Prize;
                }

                break;
        }

        // Logged on every call, including the cases that return 0.
        Debug.Log ("<color=lime>GPE_Rewards: </color>" + _amount);
        return _amount;
    } // GPE_Rewards() END ...........
} // class END ...............
