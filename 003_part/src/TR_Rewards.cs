/*
 * Works out a player's prize from a shared pot: every player's RoomTicket goes in, 15% is taken
 * off, rounded to a whole number, and the rest is split by finishing place according to how many
 * played.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class TR_Rewards : MonoBehaviour
{
    public static int RoomTicket = 100;
    public static int NumPlayers = 6;
    public static float GetReward(int pos)
    {
        return CalculateReward(pos, NumPlayers);
    }

    public static float CalculateReward(int pos, int numPlayers)
    {
        int rewardPool = RoomTicket * numPlayers;
        float rewardAmount = 0;
        float[] rewardPercentages = new float[3];
        //15% Admin Charges is value below
        float AdminChargesPercenteages = 15;
        float AdminCharges = (rewardPool * AdminChargesPercenteages) / 100;
        rewardPool = rewardPool - Mathf.RoundToInt(AdminCharges);
        // Player counts outside 2 to 6 keep three zero shares, so every place gets 0; positions
        // other than 1 to 3 also get 0. With 6 players, 600 minus 90 leaves 510, paying 229.5,
        // 178.5 and 102.
        switch (numPlayers)
        {
            case 2:
                rewardPercentages = new float[] { 65, 35, 00 };
                break;
            case 3:
                rewardPercentages = new float[] { 50, 30, 20 };
                break;
            case 4:
            case 5:
            case 6:
                rewardPercentages = new float[] { 45, 35, 20 };
                break;
            default:
                break;
        }
        switch (pos)
        {
            case 1:
                rewardAmount = rewardPool * rewardPercentages[0] / 100;
                break;
            case 2:
                rewardAmount = rewardPool * rewardPercentages[1] / 100;
                break;
            case 3:
                rewardAmount = rewardPool * rewardPercentages[2] / 100;
                break;
            default:
                break;
        }
        return rewardAmount;
    }
}
