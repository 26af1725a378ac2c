/*
 * Each time the object is enabled, shows one tip picked at random from the Inspector list. It uses
 * the English or the Danish text depending on InfoControl.IsEnglish.
 */
using UnityEngine;
using TMPro;
using static Communication;

public class TipsController : MonoBehaviour
{
    [SerializeField] TMP_Text headingText;
    [SerializeField] TMP_Text discriptionText;

    [Space(10)]
    [SerializeField] tips[] allTips;

    private void OnEnable()
    {
        // The upper bound is exclusive, so the index runs from 0 to Length - 1. With an empty
        // array it is 0 and the lookup throws.
        int randomNum = Random.Range(0, allTips.Length);

        if (InfoControl.IsEnglish)
        {
            headingText.text = allTips[randomNum].headingEN;
            discriptionText.text = allTips[randomNum].discriptionEN;
        }
        else
        {
            headingText.text = allTips[randomNum].headingDK;
            discriptionText.text = allTips[randomNum].discriptionDK;
        }
    }
}

[System.Serializable]
class tips
{
    public string headingEN;
    [TextArea]
    public string discriptionEN;
    [Space(10)]

    public string headingDK;
    [TextArea]
    public string discriptionDK;
}
