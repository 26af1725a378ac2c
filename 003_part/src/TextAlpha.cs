/*
 * Holds a UI Text together with an alpha range and a timing value for fading it.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TextAlpha
{
    public Text text;
    public float minAlpha = 0.1f;
    public float maxAlpha = 0.9f;
    public float timerAlpha = 1.0f;
}
