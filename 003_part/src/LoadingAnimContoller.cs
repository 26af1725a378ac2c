/*
 * Moves two UI images up and down each frame. Each image goes to a local Y between its own min and
 * max, set by a value from 0 to 1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnimContoller : MonoBehaviour
{

    public Image Top_IMG, Bottom_IMG;
    public RectTransform Top_Rect, Bottom_Rect;

    //top max and minpov
    public float Top_Max;
    public float Top_Min;
    public float Top_Diff;

    [Space(10)]
    //bottom max and minpov
    public float Bottom_Max;
    public float Bottom_Min;
    public float Bottom_Diff;

    [Range(0, 1)]
    public float RangeMultiplyer;

    private void Awake()
    {
        // The ranges are computed only once, here. Changing a max or min field after Awake does
        // not change the motion.
        Top_Diff = Top_Max - Top_Min;
        Bottom_Diff = Bottom_Max - Bottom_Min;
        // Any Top_Rect or Bottom_Rect set in the Inspector is replaced here, so Top_IMG and
        // Bottom_IMG must both be assigned.
        Top_Rect = Top_IMG.GetComponent<RectTransform>();
        Bottom_Rect = Bottom_IMG.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        Animate(RangeMultiplyer);
    }

    private void Animate(float load_percentage) {
        // A value of 0 or less leaves both images where they were. Example: Top_Min -100, Top_Max
        // 100 and 0.25 give _y = 0.25 * 200 - 100 = -50.
        if (load_percentage > 0)
        {
            float _y = load_percentage * Top_Diff + Top_Min;
            Top_Rect.transform.localPosition = new Vector3(0, _y, 0);
            float _by = load_percentage * Bottom_Diff + Bottom_Min;
            Bottom_Rect.transform.localPosition = new Vector3(0, _by, 0);
            Debug.Log(load_percentage + " " + _y + " " + _by);
        }
    }
}
