/*
 * Serializable holder of six strings; Unity's inspector shows each as a text area two to 100 lines
 * tall.
 */
using UnityEngine;


[System.Serializable]
public class MissionRewardInfo
{

    [TextArea(2, 100)]
    public string info;

    [TextArea(2, 100)]
    public string diamond;
    [TextArea(2, 100)]
    public string platin;
    [TextArea(2, 100)]
    public string gold;
    [TextArea(2, 100)]
    public string silver;
    [TextArea(2, 100)]
    public string bronze;

}
