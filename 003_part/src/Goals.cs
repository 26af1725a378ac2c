/*
 * Shows one mission at a time from goalTexts, starting at InfoControl.GoalId each time the object
 * is enabled, and steps forwards or backwards with wrap-around. UpdateGoalInfo fills the texts and
 * rebinds the goal button, which for goals 0 to 7 opens the Hall of Fame mission tab before
 * closing the goals panel.
 */
using UnityEngine;
using UnityEngine.UI;
using static Communication;

public class Goals : MonoBehaviour
{
    [SerializeField]
    private MainMenu_Controller mainMenu_Src;
    [SerializeField]
    private int GoalId;
    [SerializeField]
    private Button Btn_Goal;

    [SerializeField]
    private Text discriptionTxt;
    [SerializeField]
    private Text infoTxt;
    [SerializeField]
    private Text rankTxt;
    [SerializeField]
    private GoalsText[] goalTexts;

    void OnEnable()
    {
        GoalId = InfoControl.GoalId;
        UpdateGoalInfo();
    }

    public void Btn_Next(bool isNext)
    {
        // itemsCount is the last valid index. For example, with 5 entries it is 4: Next from 4
        // goes to 0, and Previous from 0 goes to 4.
        int itemsCount = goalTexts.Length - 1;
        if (isNext)
        {            
            if (GoalId >= itemsCount)
            {
                GoalId = 0;                
            }
            else
            {
                GoalId++;
            }                      
        }
        else
        {
            if (GoalId <= 0)
            {
                GoalId = itemsCount;
                
            }
            else
            {
                GoalId--;
            }
        }
        UpdateGoalInfo();
    }

    void UpdateGoalInfo()
    {
        discriptionTxt.text = "<size=45>Next mission:</size>\n" + goalTexts[GoalId].discription;
        infoTxt.text = "<size=35>Your Goals:</size>\n" + goalTexts[GoalId].info;
        // The 00 format pads to two digits, so goal 3 shows as "03".
        string levels = string.Format("{0:00.##}", GoalId);
        rankTxt.text = "Your current Level is : <color=orange>" + levels + "</color>";
        Btn_Goal.transform.GetChild(0).GetComponent<Text>().text = goalTexts[GoalId].buttonText;
        // Old listeners are removed first so repeated updates do not stack handlers. The handler
        // reads the GoalId field when clicked, not when it was added.
        Btn_Goal.onClick.RemoveAllListeners();
        Btn_Goal.onClick.AddListener(delegate {
            if (GoalId >= 0 && GoalId < 8)
            {
                mainMenu_Src.HallOfFame_Panel.SetActive(true);
                mainMenu_Src.hofMissionButton.onClick?.Invoke();
                mainMenu_Src.Missions_HallOfFame_Tab(GoalId);
            }
            mainMenu_Src.GoalsPanel.SetActive(false);

        });
    }

}

[System.Serializable]
class GoalsText
{
    [TextArea]
    public string buttonText;
    [TextArea]
    public string discription;
    [TextArea]
    public string info;
}
